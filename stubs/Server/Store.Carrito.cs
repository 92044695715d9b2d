// Stand-in for the Velnobex backend (not the real server): the cart's checkout: the partner's delivery vehicles and
// their rates (shipping = flag-fall + rate per km from the business to the address, within the vehicle's reach, the
// business's radius and a coverage zone), payment methods and limits per business, coupons (seed key "coupons": typed in
// the cart or redeemed first as a promo code), the SPEI account of each zone, and MercadoPago checkout links.
using Newtonsoft.Json.Linq;
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class VehiculoEntrega
    {
        public int ID { get; set; }                 // 3 bicycle, 4 motorbike, 5 car
        public string tipoVehiculo { get; set; }
        public string descripcion { get; set; }
        public decimal banderazo { get; set; }      // flag-fall, MXN
        public decimal porKm { get; set; }          // MXN per km
        public decimal tiempoKm { get; set; }       // minutes per km
        public decimal kmMaximo { get; set; }       // reach
        public bool permiteEfectivo { get; set; } = true;
    }

    public class CuponTienda
    {
        public int ID { get; set; }
        public string codigo { get; set; }
        public string nombre { get; set; }
        public byte id_tipo_cupon_aplicable { get; set; }   // 1 subtotal, 2 shipping, 3 whole purchase
        public byte id_tipo_monto { get; set; }             // 1 amount, 2 percentage (valor is a fraction)
        public decimal valor { get; set; }
        public decimal montoMaximo { get; set; }
        public bool aplicableMontoMaximo { get; set; }
        public decimal montoMinimoCompra { get; set; }
        public int cantidadDisponible { get; set; }
        public DateTime? vigencia { get; set; }
        public bool canjeable { get; set; }                 // usable in the cart only once redeemed as a promo code
        public List<Guid> sucursales { get; set; } = new();  // empty: every business of the partner
    }

    public class CuentaSpei
    {
        public int idZona { get; set; }
        public int id { get; set; }
        public string titular { get; set; }
        public string clabe { get; set; }
        public string banco { get; set; }
    }

    public class CarritoSeed
    {
        public List<VehiculoEntrega> vehiculos { get; set; } = new();
        public List<int> metodosPago { get; set; } = new();              // what every business takes
        public List<CuponTienda> cupones { get; set; } = new();
        public List<CuentaSpei> spei { get; set; } = new();
        public List<JObject> rangosCostosFijos { get; set; } = new();
    }

    public partial class Store
    {
        public CarritoSeed Checkout { get; private set; } = new();
        public Dictionary<int, HashSet<int>> CuponesCanjeados { get; } = new();   // user → redeemed coupon ids
        public List<(int idUsuario, int idCupon, long idPedido)> CuponesUsados { get; } = new();
        public Dictionary<long, string> PreferenciasMercadoPago { get; } = new();  // order → checkout URL
        public Dictionary<long, JObject> CargosConekta { get; } = new();            // order → the Conekta order charged

        void CargarCarrito(SeedData seed) => Checkout = seed?.coupons ?? new();

        // Shipping quote per vehicle from the business to the point (EntregaCostoEnvioV2 as the client reads it).
        public List<object> CostosEnvio(Negocio n, double lat, double lng)
        {
            var km = (decimal)Math.Round(DistanciaKm(n, lat, lng), 2);
            var cubierta = ZonaDe(n.id_socio, lat, lng) != null && km <= n.radioEntrega;
            lock (Sync)
                return Checkout.vehiculos.Select(v =>
                {
                    var valido = cubierta && km <= v.kmMaximo;
                    return (object)new { id_tipo_vehiculo = v.ID, costoEnvio = Math.Round(v.banderazo + v.porKm * km, 2), distanciaEnvio = km, eta = Math.Round(v.tiempoKm * km, 1), valido, isEnabled = valido };
                }).ToList();
        }

        public decimal CostoEnvio(Negocio n, int idVehiculo, double lat, double lng)
        {
            var v = Checkout.vehiculos.FirstOrDefault(x => x.ID == idVehiculo);
            return v == null ? -1 : Math.Round(v.banderazo + v.porKm * (decimal)Math.Round(DistanciaKm(n, lat, lng), 2), 2);
        }

        // The business's payment methods (ids the app knows: 0 cash, 2 MercadoPago, 4 terminal, 6 card, 10 transfer) with
        // the partner's limits, its vehicles and their fixed costs, as SucursalInfo adds them.
        public void AgregarPagoYEntrega(JObject info, Negocio n)
        {
            var socio = Socio(n.id_socio);
            lock (Sync)
            {
                var metodos = socio?.metodosPago.Where(m => m.active && Checkout.metodosPago.Contains(m.ID)).ToList() ?? new();
                info["MetodoPagos"] = JArray.FromObject(metodos);
                info["formaPagoLimites"] = JArray.FromObject(metodos.Select(m => new { id_sucursal = n.ID, id_metodo_pago = m.ID, active = true, m.montoMinimo, m.montoMaximo }));
                var efectivo = metodos.FirstOrDefault(m => m.ID == 0);
                info["montoMinimoEfectivo"] = efectivo?.montoMinimo ?? 0;
                info["montoMaximoEfectivo"] = efectivo?.montoMaximo ?? 0;
                var tarjeta = metodos.FirstOrDefault(m => m.ID == 6);
                info["montoMinimoTarjeta"] = tarjeta?.montoMinimo ?? 0;
                info["montoMaximoTarjeta"] = tarjeta?.montoMaximo ?? 0;
                info["Vehiculos"] = JArray.FromObject(Checkout.vehiculos.Select(v => new { v.ID, v.tipoVehiculo, v.descripcion }));
                info["CostoFijoSucursalVehiculos"] = JArray.FromObject(Checkout.vehiculos.Select(v => new
                    { id_sucursal = n.ID, id_tipo_vehiculo = v.ID, id_reparto_costo_fijo_limites = 1, costo = v.banderazo, fecha_inicio = DateTime.Today, activo = 1, v.tiempoKm }));
                var minutos = int.TryParse(new string((n.tiempoPreparacion ?? "").TakeWhile(char.IsDigit).ToArray()), out var m) ? m : 0;
                info["TiempoPreparacion"] = JObject.FromObject(new { ID = 1, id_sucursal = n.ID, n.tiempoPreparacion, minutes = minutos, fecha = DateTime.Today });
            }
        }

        public CuponTienda Cupon(string codigo) { lock (Sync) return Checkout.cupones.FirstOrDefault(c => string.Equals(c.codigo, codigo, StringComparison.OrdinalIgnoreCase)); }

        // Null when the coupon can be used by the user at the business for that purchase, else why not.
        public string RevisarCupon(CuponTienda c, int idUsuario, Guid idSucursal, decimal? monto, DateTime ahora)
        {
            lock (Sync)
            {
                if (c == null) return "El cupón no existe.";
                if (c.vigencia != null && c.vigencia < ahora) return "El cupón ya no está vigente.";
                if (c.cantidadDisponible - CuponesUsados.Count(u => u.idCupon == c.ID) <= 0) return "El cupón ya no tiene usos disponibles.";
                if (CuponesUsados.Any(u => u.idCupon == c.ID && u.idUsuario == idUsuario)) return "Ya utilizaste este cupón.";
                if (c.sucursales.Count > 0 && !c.sucursales.Contains(idSucursal)) return "El cupón no aplica en este negocio.";
                if (c.canjeable && !(CuponesCanjeados.TryGetValue(idUsuario, out var mios) && mios.Contains(c.ID))) return "Canjea primero el código en Promociones.";
                if (monto != null && monto < c.montoMinimoCompra) return $"El cupón aplica en compras desde ${c.montoMinimoCompra:0.00}.";
                return null;
            }
        }

        // The discount the coupon gives on a purchase (as the app computes it): percentages capped by montoMaximo.
        public static decimal Descuento(CuponTienda c, decimal subtotal, decimal envio)
        {
            var base_ = c.id_tipo_cupon_aplicable switch { 2 => envio, 3 => subtotal + envio, _ => subtotal };
            var d = c.id_tipo_monto == 2 ? base_ * c.valor : c.valor;
            if (c.id_tipo_monto == 2 && c.aplicableMontoMaximo && d > c.montoMaximo) d = c.montoMaximo;
            return Math.Min(d, base_);
        }

        public static object CuponInfo(CuponTienda c, Negocio n) => new
        {
            c.ID, c.nombre, nombreSucursal = n?.sucursal, c.codigo, c.valor, c.id_tipo_monto, tipoMonto = c.id_tipo_monto == 2 ? "Porcentaje" : "Monto",
            c.id_tipo_cupon_aplicable, tipoCuponAplicable = c.id_tipo_cupon_aplicable switch { 2 => "Costo de envío", 3 => "Total de compra", _ => "Subtotal de compra" },
            c.cantidadDisponible, HasDetail = false, c.montoMaximo, c.aplicableMontoMaximo,
        };
    }
}

namespace Velnobex.Backend.Models
{
    public partial class SeedData
    {
        public CarritoSeed coupons { get; set; }
    }
}
