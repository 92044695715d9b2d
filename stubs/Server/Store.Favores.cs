// Stand-in for the Velnobex backend (not the real server): favors and deliveries (errands): payment methods per service, commissions and
// costs per zone, each envío/favor kept with its items, addresses, people, payment, status history and ratings.
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public partial class Store
    {
        public const int TipoEnvio = 2, TipoFavor = 3;
        public const int EstatusSolicitado = 1, EstatusCancelado = 2, EstatusConcluido = 9;

        public List<MetodoPagoServicio> MetodosPagoServicio { get; } = new();
        public List<ComisionZonaServicio> ComisionesServicio { get; } = new();
        public List<TarifaServicio> TarifasServicio { get; } = new();
        public Dictionary<int, List<EstatusFavor>> EstatusServicios { get; } = new();        // by service type
        public Dictionary<int, List<TipoCalificacionFavor>> TiposCalificacion { get; } = new();
        public List<string> ArticulosFavor { get; } = new();                                    // names suggested while typing an item
        public List<ServicioCliente> Servicios { get; } = new();                                // envíos and favores
        public Dictionary<string, byte[]> FotosArticulos { get; } = new();

        long nextServicio = 1;

        void CargarFavores(SeedData seed)
        {
            var f = seed?.favores ?? new SeedFavores();
            MetodosPagoServicio.AddRange(f.metodosPago);
            ComisionesServicio.AddRange(f.comisiones);
            TarifasServicio.AddRange(f.tarifas);
            EstatusServicios[TipoEnvio] = f.estatusEnvio;
            EstatusServicios[TipoFavor] = f.estatusFavor;
            TiposCalificacion[TipoEnvio] = f.calificacionesEnvio;
            TiposCalificacion[TipoFavor] = f.calificacionesFavor;
            ArticulosFavor.AddRange(f.articulos);
        }

        // The zone of the partner covering both points, null when either is uncovered or they fall in different zones.
        public Zona ZonaComun(Guid idSocio, double latO, double lngO, double latD, double lngD)
        {
            var o = ZonaDe(idSocio, latO, lngO);
            var d = ZonaDe(idSocio, latD, lngD);
            return o != null && d != null && o.idZona == d.idZona ? o : null;
        }

        public List<ComisionZonaServicio> Comisiones(int idZona, int tipo)
        {
            lock (Sync) return ComisionesServicio.Where(c => c.id_zona_urbana == idZona && c.id_tipo_servicio == tipo).ToList();
        }

        // The service's cost by distance (the straight-line distance the Google directions stand-in also gives), per vehicle.
        public List<CostoFavor> Costos(int tipo, double latO, double lngO, double latD, double lngD)
        {
            var km = DistanciaKm(latO, lngO, latD, lngD);
            lock (Sync)
                return TarifasServicio.Where(t => t.id_tipo_servicio == tipo).Select(t =>
                {
                    var valido = km <= (double)t.kmMaximo;
                    return new CostoFavor
                    {
                        id_tipo_vehiculo = t.id_tipo_vehiculo,
                        distanciaEnvio = Math.Round((decimal)km, 2),
                        costoEnvio = Math.Ceiling(t.costoBase + t.costoKm * (decimal)km),
                        eta = Math.Ceiling((decimal)(km / (double)t.velocidadKmH * 60)),
                        valido = valido,
                        isEnabled = valido,
                        log = valido ? null : $"La distancia máxima del servicio es de {t.kmMaximo} km.",
                    };
                }).ToList();
        }

        public ServicioCliente AgregarServicio(ServicioCliente s)
        {
            lock (Sync)
            {
                s.id_servicio = nextServicio++;
                s.fechaCreacion = DateTime.UtcNow;
                s.id_estatus = EstatusSolicitado;
                s.Estatus.Add(new ServicioEstatusInfo { id_servicio = s.id_servicio, id_estatus = EstatusSolicitado, estatus = NombreEstatus(s.id_tipo_servicio, EstatusSolicitado), fechaRegistro = s.fechaCreacion });
                foreach (var a in s.Articulos) a.id_servicio = s.id_servicio;
                foreach (var d in new[] { s.DireccionOrigen, s.DireccionDestino }) d.id_servicio = s.id_servicio;
                foreach (var p in new[] { s.ClienteProporciona, s.ClienteRecibe }.Where(p => p != null)) p.id_servicio = s.id_servicio;
                s.Pago.id_servicio = s.id_servicio;
                Servicios.Add(s);
                return s;
            }
        }

        public string NombreEstatus(int tipo, int idEstatus) =>
            EstatusServicios.TryGetValue(tipo, out var l) ? l.FirstOrDefault(e => e.id_estatus == idEstatus)?.descripcion : null;

        // The courier moves a service on: only to the next status of its type's list, or to cancelled before it is picked up.
        public string CambiarEstatus(ServicioCliente s, int idEstatus)
        {
            lock (Sync)
            {
                var lista = EstatusServicios[s.id_tipo_servicio].Where(e => e.id_estatus != EstatusCancelado).Select(e => e.id_estatus).ToList();
                if (s.id_estatus == EstatusCancelado || s.id_estatus == EstatusConcluido) return "El servicio ya terminó.";
                if (idEstatus == EstatusCancelado)
                {
                    if (lista.IndexOf(s.id_estatus) > 1) return "El servicio ya no se puede cancelar.";
                }
                else if (lista.IndexOf(idEstatus) != lista.IndexOf(s.id_estatus) + 1)
                    return "El estatus no sigue al actual.";
                s.id_estatus = idEstatus;
                s.Estatus.Add(new ServicioEstatusInfo { id_servicio = s.id_servicio, id_estatus = idEstatus, estatus = NombreEstatus(s.id_tipo_servicio, idEstatus), fechaRegistro = DateTime.UtcNow });
                return null;
            }
        }
    }
}

namespace Velnobex.Backend.Models
{
    // A payment method offered for a service type (2 envío, 3 favor, 4 taxi); id_metodo_pago 0 cash, 1 card, 4 terminal.
    public class MetodoPagoServicio
    {
        public int id_tipo_servicio { get; set; }
        public int id_metodo_pago { get; set; }
        public decimal montoMinimo { get; set; }
        public decimal montoMaximo { get; set; }
        public bool activo { get; set; }
    }

    // The platform's commission in a zone for a service type and payment method (null: any method).
    public class ComisionZonaServicio
    {
        public int id_comision_zona_servicio { get; set; }
        public byte id_comision { get; set; }
        public int id_tipo_servicio { get; set; }
        public byte? id_metodo_pago { get; set; }
        public int id_zona_urbana { get; set; }
        public string nombre { get; set; }
        public decimal valor { get; set; }
    }

    // The courier's rate for a service type and vehicle: base + per km, up to a distance.
    public class TarifaServicio
    {
        public int id_tipo_servicio { get; set; }
        public int id_tipo_vehiculo { get; set; }
        public decimal costoBase { get; set; }
        public decimal costoKm { get; set; }
        public decimal kmMaximo { get; set; }
        public decimal velocidadKmH { get; set; }
    }

    public class CostoFavor
    {
        public decimal costoEnvio { get; set; }
        public decimal distanciaEnvio { get; set; }
        public decimal eta { get; set; }
        public bool valido { get; set; }
        public string log { get; set; }
        public int id_tipo_vehiculo { get; set; }
        public bool isEnabled { get; set; }
    }

    public class DistanciaFavor
    {
        public decimal latitudOrigen { get; set; }
        public decimal longitudOrigen { get; set; }
        public decimal latitudDestino { get; set; }
        public decimal longitudDestino { get; set; }
        public string codigoPaisOrigen { get; set; }
        public string codigoPaisDestino { get; set; }
    }

    public class EstatusFavor
    {
        public int id_estatus { get; set; }
        public string descripcion { get; set; }
    }

    public class TipoCalificacionFavor
    {
        public int ID { get; set; }
        public string tipo { get; set; }
    }

    // What the app sends for an envío (EnvioClienteRegistro) or a favor (FavorClienteRegistro).
    public class ServicioRegistro
    {
        public string comentario { get; set; }
        public decimal eta { get; set; }
        public decimal distanciaEnvio { get; set; }
        public DireccionServicioRegistro DireccionOrigen { get; set; }
        public DireccionServicioRegistro DireccionDestino { get; set; }
        public PersonaServicioRegistro ClienteProporciona { get; set; }
        public PersonaServicioRegistro ClienteRecibe { get; set; }
        public PagoServicioRegistro Pago { get; set; }
        public List<ArticuloServicioRegistro> Articulos { get; set; }
    }

    public class DireccionServicioRegistro
    {
        public int? id_direccion { get; set; }
        public string pais { get; set; }
        public string calle { get; set; }
        public string colonia { get; set; }
        public string numeroInterior { get; set; }
        public string numeroExterior { get; set; }
        public string ciudad { get; set; }
        public string estado { get; set; }
        public int codigoPostal { get; set; }
        public string CP { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public string referencia { get; set; }
        public int? idZona { get; set; }
    }

    public class PersonaServicioRegistro
    {
        public int id_tipo_persona { get; set; }
        public string nombre { get; set; }
        public string parentesco { get; set; }
    }

    public class PagoServicioRegistro
    {
        public int id_metodo_pago { get; set; }
        public string pagaCon { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal costoEstimadoProductos { get; set; }
        public decimal costoEstimadoTotal { get; set; }
        public decimal costoTotal { get; set; }
    }

    public class ArticuloServicioRegistro
    {
        public string nombre { get; set; }
        public int cantidad { get; set; }
        public string foto { get; set; }
    }

    public class CalificacionesFavor
    {
        public long id_servicio { get; set; }
        public string comentarioSugerencia { get; set; }
        public List<CalificacionFavor> Calificaciones { get; set; }
    }

    public class CalificacionFavor
    {
        public int id_tipo_calificacion { get; set; }
        public int calificacion { get; set; }
        public string comentario { get; set; }
    }

    // A stored envío or favor, in the shape the app reads (ServicioClienteInfo).
    public class ServicioCliente
    {
        public long id_servicio { get; set; }
        public int id_cliente { get; set; }
        public Guid id_socio { get; set; }
        public int id_zona_urbana { get; set; }
        public int id_estatus { get; set; }
        public int id_tipo_servicio { get; set; }
        public DateTime fechaCreacion { get; set; }
        public string comentario { get; set; }
        public string comentarioRechazo { get; set; }
        public string comentarioSugerencia { get; set; }
        public decimal eta { get; set; }
        public decimal? kmDestinoCliente { get; set; }
        public List<ServicioArticulo> Articulos { get; set; } = new();
        public ServicioDireccion DireccionOrigen { get; set; }
        public ServicioDireccion DireccionDestino { get; set; }
        public List<ServicioEstatusInfo> Estatus { get; set; } = new();
        public ServicioPersona ClienteProporciona { get; set; } = new();
        public ServicioPersona ClienteRecibe { get; set; } = new();
        public ServicioPagoInfo Pago { get; set; } = new();
        public List<ServicioCalificacion> Calificaciones { get; set; } = new();
    }

    public class ServicioArticulo
    {
        public long ID { get; set; }
        public long id_servicio { get; set; }
        public string nombre { get; set; }
        public int cantidad { get; set; }
        public string foto { get; set; }
    }

    public class ServicioDireccion
    {
        public long id_servicio { get; set; }
        public int id_tipo_servicio { get; set; }
        public int id_tipo_direccion { get; set; }        // 1 origin, 2 destination
        public string tipoDireccion { get; set; }
        public bool activa { get; set; } = true;
        public long? id_direccion { get; set; }
        public string pais { get; set; }
        public string calle { get; set; }
        public string colonia { get; set; }
        public string numeroInterior { get; set; }
        public string numeroExterior { get; set; }
        public string ciudad { get; set; }
        public string estado { get; set; }
        public int codigoPostal { get; set; }
        public string CP { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public string referencia { get; set; }
    }

    public class ServicioPersona
    {
        public long id_servicio { get; set; }
        public int id_tipo_usuario_envio { get; set; }     // 1 hands over, 2 receives
        public int id_tipo_persona { get; set; }           // 1 the customer, 2 someone else, 3 the business owner
        public string nombre { get; set; }
        public string parentesco { get; set; }
    }

    public class ServicioPagoInfo
    {
        public long id_servicio { get; set; }
        public DateTime fechaPago { get; set; }
        public int id_metodo_pago { get; set; }
        public decimal costoEstimadoProductos { get; set; }
        public decimal costoProductos { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal costoEstimadoTotal { get; set; }
        public decimal costoTotalFavor { get; set; }
        public decimal propina { get; set; }
        public decimal pagadoCon { get; set; }
        public string quienRecibe { get; set; }
        public decimal cambioEntregado { get; set; }
        public string pagaCon { get; set; }
        public decimal? iva { get; set; }
        public decimal? comisionVelnobex { get; set; }
    }

    public class ServicioEstatusInfo
    {
        public long id_servicio { get; set; }
        public int id_estatus { get; set; }
        public string estatus { get; set; }
        public DateTime fechaRegistro { get; set; }
    }

    public class ServicioCalificacion
    {
        public long ID { get; set; }
        public long id_servicio { get; set; }
        public int id_tipo_servicio { get; set; }
        public int id_tipo_calificacion { get; set; }
        public string tipoCalificacion { get; set; }
        public int calificacion { get; set; }
        public string comentario { get; set; }
    }

    public class SeedFavores
    {
        public List<MetodoPagoServicio> metodosPago { get; set; } = new();
        public List<ComisionZonaServicio> comisiones { get; set; } = new();
        public List<TarifaServicio> tarifas { get; set; } = new();
        public List<EstatusFavor> estatusEnvio { get; set; } = new();
        public List<EstatusFavor> estatusFavor { get; set; } = new();
        public List<TipoCalificacionFavor> calificacionesEnvio { get; set; } = new();
        public List<TipoCalificacionFavor> calificacionesFavor { get; set; } = new();
        public List<string> articulos { get; set; } = new();
    }

    public partial class SeedData
    {
        public SeedFavores favores { get; set; }
    }
}
