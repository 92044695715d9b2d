// Stand-in for the Velnobex backend (not the real server): taxi trips: price by vehicle type and distance (the seed's rates), requested and
// scheduled trips with their addresses, payment, driver, QR code, status history, driver/passenger positions and ratings.
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public partial class Store
    {
        public const int TipoTaxi = 4;
        public const int TaxiBuscando = 1, TaxiAsignado = 2, TaxiEnCamino = 3, TaxiEnDireccion = 4, TaxiQrValidado = 5, TaxiEnCurso = 6,
            TaxiTerminado = 7, TaxiCancelado = 12, TaxiProgramado = 13;

        public List<TarifaTaxi> TarifasTaxi { get; } = new();
        public List<Taxista> Taxistas { get; } = new();
        public List<EstatusFavor> EstatusTaxi { get; } = new();
        public List<TipoCalificacionFavor> CalificacionesTaxi { get; } = new();
        public List<ViajeTaxi> Viajes { get; } = new();

        long nextViaje = 5001;     // trip ids apart from the favors' service ids

        void CargarTaxi(SeedData seed)
        {
            var t = seed?.taxi ?? new SeedTaxi();
            TarifasTaxi.AddRange(t.tarifas);
            Taxistas.AddRange(t.taxistas);
            EstatusTaxi.AddRange(t.estatus);
            CalificacionesTaxi.AddRange(t.calificaciones);
        }

        // The price of a trip of km kilometres: the base fare covers kmIncluidos, each further km begun costs costoKm. Null: no such vehicle.
        public CostoTaxi CostoTaxi(int tipoVehiculo, double km)
        {
            TarifaTaxi r;
            lock (Sync) r = TarifasTaxi.FirstOrDefault(x => x.id_tipo_vehiculo == tipoVehiculo);
            if (r == null) return null;
            var extra = Math.Max(0, (int)Math.Ceiling(km) - r.kmIncluidos) * r.costoKm;
            return new CostoTaxi { costo_base = r.costoBase, costo_extra = extra, costo_total = r.costoBase + extra };
        }

        public ViajeTaxi AgregarViaje(ViajeTaxi v)
        {
            lock (Sync)
            {
                v.id = nextViaje++;
                v.fechaCreacion = DateTime.UtcNow;
                v.Historial.Add(new EstatusViaje { id_estatus = v.id_estatus, fechaRegistro = v.fechaCreacion });
                Viajes.Add(v);
                return v;
            }
        }

        public ViajeTaxi Viaje(int idUsuario, long id) { lock (Sync) return Viajes.FirstOrDefault(v => v.id == id && v.id_cliente == idUsuario); }

        public string NombreEstatusTaxi(int id) { lock (Sync) return EstatusTaxi.FirstOrDefault(e => e.id_estatus == id)?.descripcion; }

        // Moves a trip to idEstatus when it is the status that follows the current one (1→2→…→7), or to cancelled before the ride starts.
        public string CambiarEstatusTaxi(ViajeTaxi v, int idEstatus, string motivo = null)
        {
            lock (Sync)
            {
                if (v.id_estatus == TaxiCancelado || v.id_estatus >= TaxiTerminado && v.id_estatus != TaxiProgramado) return "El viaje ya terminó.";
                if (idEstatus == TaxiCancelado)
                {
                    if (v.id_estatus >= TaxiEnCurso && v.id_estatus != TaxiProgramado) return "El viaje ya comenzó, no se puede cancelar.";
                    v.comentarioRechazo = motivo;
                }
                else if (v.id_estatus == TaxiProgramado || idEstatus != v.id_estatus + 1 || idEstatus > TaxiTerminado)
                    return "El estatus no sigue al actual.";
                if (idEstatus == TaxiTerminado)
                    v.tiempoReal = (int)Math.Ceiling((DateTime.UtcNow - v.Historial.Last(h => h.id_estatus == TaxiEnCurso).fechaRegistro).TotalMinutes);
                v.id_estatus = idEstatus;
                v.Historial.Add(new EstatusViaje { id_estatus = idEstatus, fechaRegistro = DateTime.UtcNow });
                return null;
            }
        }

        // The trip as the app reads it (InformacionTaxi): origin and destination in `direccion`, the driver and vehicle once assigned.
        public object InfoTaxi(ViajeTaxi v)
        {
            lock (Sync)
            {
                var t = Taxistas.FirstOrDefault(x => x.id == v.id_taxista);
                object Dir(DireccionServicioRegistro d, int tipo) => new
                {
                    id = tipo, d.pais, d.calle, d.colonia, d.numeroInterior, d.numeroExterior, d.ciudad, d.estado, d.codigoPostal, d.CP,
                    d.latitud, d.longitud, d.referencia, id_servicio = v.id, id_tipo_direccion = tipo,
                };
                return new
                {
                    v.id, v.id_cliente, v.id_estatus, id_tipo_servicio = TipoTaxi, v.fechaCreacion, fechaReservacion = v.fechaProgramada ?? v.fechaCreacion,
                    v.comentario, v.comentarioRechazo, id_sucursal_reparto = (string)null, v.kmDestinoCliente, v.tiempoAproximado, v.tiempoReal, v.qr,
                    pago = new[] { new
                    {
                        id_servicio = v.id, fechaPago = v.fechaCreacion, v.Pago.id_metodo_pago, costoEnvio = v.Pago.costoTotal, costoEstimadoTotal = v.Pago.costoTotal,
                        v.Pago.costoAdicional, v.Pago.costoVariable, v.Pago.pagaCon, costoTotalFavor = v.Pago.costoTotal,
                    } },
                    articulo = new object[0],
                    direccion = new[] { Dir(v.Origen, 1), Dir(v.Destino, 2) },
                    repartidor = t == null ? new object[0] : new object[] { new { t.id, t.nombre, t.apellidos, t.celular, t.calificacion, t.fotoRepartidor, activo = true } },
                    vehiculos = t == null ? new object[0] : new object[] { new { t.vehiculo.id, t.vehiculo.marca, t.vehiculo.modelo, t.vehiculo.placas, t.vehiculo.color, id_tipo_vehiculo = t.vehiculo.id_tipo_vehiculo, id_repartidor = t.id, activo = true } },
                };
            }
        }
    }
}

namespace Velnobex.Backend.Models
{
    public partial class SeedData
    {
        public SeedTaxi taxi { get; set; }
    }

    public class SeedTaxi
    {
        public List<TarifaTaxi> tarifas { get; set; } = new();
        public List<Taxista> taxistas { get; set; } = new();
        public List<EstatusFavor> estatus { get; set; } = new();
        public List<TipoCalificacionFavor> calificaciones { get; set; } = new();
    }

    public class TarifaTaxi
    {
        public int id_tipo_vehiculo { get; set; }
        public string tipo { get; set; }
        public decimal costoBase { get; set; }
        public int kmIncluidos { get; set; }
        public decimal costoKm { get; set; }
    }

    public class CostoTaxi
    {
        public decimal costo_total { get; set; }
        public decimal costo_base { get; set; }
        public decimal costo_extra { get; set; }
    }

    public class VehiculoTaxi
    {
        public int id { get; set; }
        public int id_tipo_vehiculo { get; set; }
        public string marca { get; set; }
        public string modelo { get; set; }
        public string color { get; set; }
        public string placas { get; set; }
    }

    public class Taxista
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string celular { get; set; }
        public int calificacion { get; set; }
        public string fotoRepartidor { get; set; }
        public double latitud { get; set; }       // where the driver is when he accepts a trip
        public double longitud { get; set; }
        public VehiculoTaxi vehiculo { get; set; } = new();
    }

    public class PagoTaxi
    {
        public int id_metodo_pago { get; set; }
        public string pagaCon { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal costoEstimadoTotal { get; set; }
        public decimal costoAdicional { get; set; }
        public decimal costoVariable { get; set; }
        public decimal costoTotal { get; set; }
    }

    // What the app posts (TaxiServicioClienteRegistro / …Program).
    public class TaxiRegistro
    {
        public string comentario { get; set; }
        public DateTime? fechaProgramada { get; set; }
        public int tiempoAproximado { get; set; }
        public decimal kmDestinoCliente { get; set; }
        public DireccionServicioRegistro DireccionOrigen { get; set; }
        public DireccionServicioRegistro DireccionDestino { get; set; }
        public PagoTaxi Pago { get; set; }
    }

    public class EstatusViaje
    {
        public int id_estatus { get; set; }
        public DateTime fechaRegistro { get; set; }
    }

    public class PosicionTaxi
    {
        public int id_estatus { get; set; }
        public double latitud { get; set; }
        public double longitud { get; set; }
        public DateTime fecha { get; set; }
        public int id_usuario { get; set; }
    }

    public class CalificacionTaxi
    {
        public int id_tipo_calificacion { get; set; }
        public int calificacion { get; set; }
        public string comentario { get; set; }
    }

    public class ViajeTaxi
    {
        public long id { get; set; }
        public int id_cliente { get; set; }
        public Guid id_socio { get; set; }
        public int id_estatus { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime? fechaProgramada { get; set; }
        public string comentario { get; set; }
        public string comentarioRechazo { get; set; }
        public double kmDestinoCliente { get; set; }     // metres, as the app measures the route
        public int tiempoAproximado { get; set; }        // seconds
        public int? tiempoReal { get; set; }             // minutes, from the ride's start to its end
        public string qr { get; set; }
        public bool sinQr { get; set; }                  // the passenger went on without a valid QR
        public int? id_taxista { get; set; }
        public long? reordenDe { get; set; }             // the trip this one repeats
        public DireccionServicioRegistro Origen { get; set; } = new();
        public DireccionServicioRegistro Destino { get; set; } = new();
        public PagoTaxi Pago { get; set; } = new();
        public List<EstatusViaje> Historial { get; set; } = new();
        public List<PosicionTaxi> PosicionesTaxista { get; set; } = new();
        public List<PosicionTaxi> PosicionesCliente { get; set; } = new();
        public List<CalificacionTaxi> Calificaciones { get; set; } = new();
        public string comentarioCalificacion { get; set; }
        public List<string> QrLeidos { get; set; } = new();
    }
}
