// Stand-in for the Velnobex backend (not the real server): the customers' orders (items priced from the business's
// products, combos, totals, payment, delivery), their status timeline (moved only for the business/courier), their
// ratings, and the complements saved with a favourite product.
using Newtonsoft.Json.Linq;
namespace Velnobex.Backend
{
    public class PedidoLinea
    {
        public long ID { get; set; }
        public long id_producto { get; set; }
        public string nombreProducto { get; set; }
        public decimal precio { get; set; }
        public int cantidad { get; set; }
        public string comentario { get; set; }
        public List<long> complementos { get; set; } = new();
        public decimal costo_complementos { get; set; }
        public decimal costo_final => (precio + costo_complementos) * cantidad;
    }

    public class PedidoComboLinea
    {
        public int id_combo { get; set; }
        public string nombreCombo { get; set; }
        public decimal precioRegular { get; set; }
        public decimal precioCombo { get; set; }
        public int cantidad { get; set; }
    }

    public class PedidoEstatusCambio
    {
        public int id_estatus { get; set; }
        public DateTime fecha { get; set; }
    }

    public class PedidoCliente
    {
        public long ID { get; set; }
        public int id_usuario { get; set; }
        public Guid id_socio { get; set; }
        public Guid id_sucursal { get; set; }
        public bool entregaDomicilio { get; set; }
        public string direccion { get; set; }
        public string referencia { get; set; }
        public decimal clienteLatitud { get; set; }
        public decimal clienteLongitud { get; set; }
        public decimal kmNegocioCliente { get; set; }
        public decimal etaReparto { get; set; }
        public int? id_tipo_vehiculo { get; set; }
        public DateTime fechaCreacion { get; set; }
        public List<PedidoLinea> Productos { get; } = new();
        public List<PedidoComboLinea> Combos { get; } = new();
        public List<int> Cupones { get; set; } = new();
        public int tipoPago { get; set; }
        public string pagaCon { get; set; }
        public decimal propina { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal descuento { get; set; }
        public decimal importe => Productos.Sum(p => p.costo_final) + Combos.Sum(c => c.precioCombo * c.cantidad);
        public decimal totalPagado => importe + costoEnvio - descuento;
        public List<PedidoEstatusCambio> Estatus { get; } = new();
        public int id_estatus => Estatus.Last().id_estatus;
        public TimeSpan? horaRecoleccion { get; set; }
        public string comentarioRechazo { get; set; }
        public JObject Calificacion { get; set; }      // EntregaCalificaciones as the client sent it
    }

    public partial class Store
    {
        public const int PedidoEnEspera = 1, PedidoRechazado = 2, PedidoAceptado = 3, PedidoEntregado = 11, PedidoArchivado = 12;

        public static readonly Dictionary<int, string> EstatusPedido = new()
        {
            [1] = "En espera", [2] = "Rechazado", [3] = "Aceptado", [4] = "Asignado", [5] = "En preparación", [6] = "Pedido listo",
            [7] = "En camino a origen", [8] = "Pedido recolectado", [9] = "En camino a destino", [10] = "Llegada al destino",
            [11] = "Entregado", [12] = "Archivado",
        };

        public List<PedidoCliente> Pedidos { get; } = new();
        public Dictionary<(int Cliente, long Producto), List<long>> ComplementosFavoritos { get; } = new();
        long ultimoPedido, ultimaLineaPedido;

        void CargarPedidos(Models.SeedData seed)
        {
        }

        public PedidoCliente Pedido(long id) { lock (Sync) return Pedidos.FirstOrDefault(p => p.ID == id); }

        // Turns one PedidoNuevo the app sends (as JSON) into the user's stored order; returns the order's new id.
        // Lines are priced from the business's products and chosen options (what the app says they cost is not trusted);
        // a product of another business, an unknown option or an empty order throws InvalidOperationException (its
        // message is for the user). Stock is not taken here.
        public long AgregarPedido(int idUsuario, JObject pedidoNuevo)
        {
            lock (Sync)
            {
                var idSucursal = (Guid?)pedidoNuevo["id_sucursal"] ?? Guid.Empty;
                var negocio = Negocios.FirstOrDefault(n => n.ID == idSucursal) ?? throw new InvalidOperationException("El negocio no existe.");
                var pago = pedidoNuevo["PedidoPago"] as JObject ?? new JObject();
                var domicilio = (bool?)pedidoNuevo["entregaDomicilio"] ?? false;
                var pedido = new PedidoCliente
                {
                    id_usuario = idUsuario, id_socio = negocio.id_socio, id_sucursal = negocio.ID, entregaDomicilio = domicilio,
                    direccion = (string)pedidoNuevo["direccion"], referencia = (string)pedidoNuevo["referencia"],
                    clienteLatitud = (decimal?)pedidoNuevo["clienteLatitud"] ?? 0, clienteLongitud = (decimal?)pedidoNuevo["clienteLongitud"] ?? 0,
                    kmNegocioCliente = (decimal?)pedidoNuevo["kmNegocioCliente"] ?? 0, etaReparto = (decimal?)pedidoNuevo["etaReparto"] ?? 0,
                    id_tipo_vehiculo = domicilio ? (int?)pedidoNuevo["id_tipo_vehiculo"] : null, fechaCreacion = DateTime.UtcNow,
                    Cupones = (pedidoNuevo["Cupones"] as JArray)?.Select(c => (int)c).ToList() ?? new(),
                    tipoPago = (int?)pago["tipoPago"] ?? 0, pagaCon = (string)pago["pagaCon"], propina = (decimal?)pago["propina"] ?? 0,
                    costoEnvio = domicilio ? (decimal?)pago["costoEnvio"] ?? 0 : 0,
                };
                foreach (var item in (pedidoNuevo["Productos"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    var (p, n) = Producto((long?)item["id_producto"] ?? 0);
                    if (p == null || n != negocio) throw new InvalidOperationException("El producto no es de este negocio.");
                    var cantidad = (int?)item["cantidad"] ?? 0;
                    if (cantidad <= 0) throw new InvalidOperationException("La cantidad debe ser mayor a cero.");
                    var linea = new CarritoLinea { id_producto = (long)p["ID"], complementos = (item["Complementos"] as JArray)?.Where(c => c.Type != JTokenType.Null).Select(c => (long)c).ToList() ?? new() };
                    var motivo = RevisarComplementos(p, linea.complementos);
                    if (motivo != null) throw new InvalidOperationException(motivo);
                    pedido.Productos.Add(new PedidoLinea
                    {
                        ID = ++ultimaLineaPedido, id_producto = linea.id_producto, nombreProducto = (string)p["nombre"], precio = Precio(p), cantidad = cantidad,
                        comentario = (string)item["comentario"], complementos = linea.complementos, costo_complementos = PrecioLinea(linea) - Precio(p),
                    });
                }
                foreach (var c in (pedidoNuevo["Combos"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                    pedido.Combos.Add(new PedidoComboLinea
                    {
                        id_combo = (int?)c["id_combo"] ?? 0, nombreCombo = (string)c["nombreCombo"], precioRegular = (decimal?)c["precioRegular"] ?? 0,
                        precioCombo = (decimal?)c["precioCombo"] ?? 0, cantidad = (int?)c["cantidad"] ?? 0,
                    });
                if (pedido.Productos.Count == 0 && pedido.Combos.Count == 0) throw new InvalidOperationException("No tiene productos agregados");
                pedido.ID = ++ultimoPedido;
                pedido.Estatus.Add(new PedidoEstatusCambio { id_estatus = PedidoEnEspera, fecha = pedido.fechaCreacion });
                Pedidos.Add(pedido);
                return pedido.ID;
            }
        }

        // Which tab lists the order: 1 in progress, 2 past (delivered), 3 cancelled (rejected or archived).
        public static int OpcionDe(PedidoCliente p) => p.id_estatus == PedidoEntregado ? 2 : p.id_estatus is PedidoRechazado or PedidoArchivado ? 3 : 1;

        // The business/courier moves the order on; null when done, else why not. Only forward, never out of a final state.
        public string CambiarEstatus(long idPedido, int idEstatus, TimeSpan? horaRecoleccion, string comentario, DateTime ahora)
        {
            lock (Sync)
            {
                var p = Pedido(idPedido);
                if (p == null) return "El pedido no existe.";
                if (!EstatusPedido.ContainsKey(idEstatus)) return "El estatus no existe.";
                if (OpcionDe(p) != 1) return "El pedido ya terminó.";
                if (idEstatus == PedidoRechazado && p.id_estatus != PedidoEnEspera) return "Solo se puede rechazar un pedido en espera.";
                if (idEstatus <= p.id_estatus) return "El pedido ya pasó por ese estatus.";
                if (idEstatus == PedidoAceptado) p.horaRecoleccion = horaRecoleccion ?? ahora.TimeOfDay.Add(TimeSpan.FromMinutes(20));
                if (idEstatus is PedidoRechazado or PedidoArchivado) p.comentarioRechazo = comentario;
                p.Estatus.Add(new PedidoEstatusCambio { id_estatus = idEstatus, fecha = ahora });
                return null;
            }
        }
    }
}
