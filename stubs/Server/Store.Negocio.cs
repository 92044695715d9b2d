// Stand-in for the Velnobex backend (not the real server): a business's weekly opening hours (SucursalInfo.HorarioSemanal)
// built from the hours the store holds, digital menus (seed key menus: gallery pages or a PDF), the customers' carts (one per user and business, lines of products or combos) and their
// favourite products.
using Newtonsoft.Json.Linq;

namespace Velnobex.Backend
{
    public class CarritoLinea
    {
        public long ID { get; set; }
        public long id_producto { get; set; }
        public int? id_combo { get; set; }          // a combo line (id_producto 0)
        public int cantidad { get; set; }
        public string comentario { get; set; }
        public List<long> complementos { get; set; } = new();
    }

    public class CarritoCliente
    {
        public long ID { get; set; }
        public int id_usuario { get; set; }
        public Guid id_sucursal { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaEdicion { get; set; }
        public List<CarritoLinea> Lineas { get; } = new();
    }

    public class ProductoFavoritoCliente
    {
        public int id_cliente { get; set; }
        public long id_producto { get; set; }
        public Guid id_sucursal { get; set; }
    }

    public partial class Store
    {
        public List<ProductoFavoritoCliente> ProductosFavoritos { get; } = new();
        public List<JObject> Menus { get; } = new();      // Menu as the client reads it (id_sucursal, tipo_menu 1 gallery / 2 PDF, pdf_url, Pages)

        void CargarNegocio(Models.SeedData seed) => Menus.AddRange(seed?.menus ?? new());

        public JObject MenuDe(Guid idSucursal) { lock (Sync) return (JObject)Menus.FirstOrDefault(m => (Guid?)m["id_sucursal"] == idSucursal)?.DeepClone(); }

        static readonly string[] Dias = { "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" };

        public List<CarritoCliente> Carritos { get; } = new();
        long ultimoCarrito, ultimaLinea;

        public static List<object> HorarioSemanal(Negocio n) =>
            Enumerable.Range(0, 7).Select(d => (object)new { dia = Dias[d], abierto = true, horaInicio = n.horaInicio, horaFin = n.horaFin, numeroDia = d }).ToList();

        // The product with that id and its business, or (null, null).
        public (JObject Producto, Negocio Negocio) Producto(long id)
        {
            lock (Sync)
                foreach (var n in Negocios)
                    foreach (var p in n.productos)
                        if ((long?)p["ID"] == id) return (p, n);
            return (null, null);
        }

        // Adds quantity of a product to the user's cart of its business (created on first use); null when added, else why not.
        public string AgregarAlCarrito(int idUsuario, long idProducto, int cantidad, string comentario, List<long> complementos, DateTime ahora)
        {
            lock (Sync)
            {
                var (p, n) = Producto(idProducto);
                if (p == null || !((bool?)p["disponible"] ?? false)) return "El producto no está disponible.";
                if (cantidad <= 0) return "La cantidad debe ser mayor a cero.";
                if (!Abierto(n, ahora)) return "Por el momento el negocio está cerrado.";
                var motivo = RevisarComplementos(p, complementos);
                if (motivo != null) return motivo;
                var carrito = Carritos.FirstOrDefault(c => c.id_usuario == idUsuario && c.id_sucursal == n.ID);
                var enCarrito = carrito?.Lineas.Where(l => l.id_producto == idProducto).Sum(l => l.cantidad) ?? 0;
                if (!((bool?)p["venderSinStock"] ?? false) && enCarrito + cantidad > ((int?)p["stock"] ?? 0))
                    return "La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto";
                if (carrito == null)
                    Carritos.Add(carrito = new CarritoCliente { ID = ++ultimoCarrito, id_usuario = idUsuario, id_sucursal = n.ID, fechaCreacion = ahora });
                carrito.fechaEdicion = ahora;
                var linea = carrito.Lineas.FirstOrDefault(l => l.id_producto == idProducto && l.comentario == comentario && l.complementos.SequenceEqual(complementos));
                if (linea == null)
                    carrito.Lineas.Add(new CarritoLinea { ID = ++ultimaLinea, id_producto = idProducto, cantidad = cantidad, comentario = comentario, complementos = complementos });
                else
                    linea.cantidad += cantidad;
                return null;
            }
        }

        // True while the user can still add the product: sold without stock, or more in stock than already in their cart.
        public bool HayExistencias(int? idUsuario, long idProducto)
        {
            lock (Sync)
            {
                var (p, _) = Producto(idProducto);
                if (p == null || !((bool?)p["disponible"] ?? false)) return false;
                if ((bool?)p["venderSinStock"] ?? false) return true;
                var enCarrito = Carritos.Where(c => c.id_usuario == idUsuario).SelectMany(c => c.Lineas).Where(l => l.id_producto == idProducto).Sum(l => l.cantidad);
                return ((int?)p["stock"] ?? 0) > enCarrito;
            }
        }

        public static decimal Precio(JObject p) => (decimal?)p["precio"] ?? 0;

        static IEnumerable<JObject> Grupos(JObject p) => (p["complementos"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        static IEnumerable<JObject> Opciones(JObject grupo) => (grupo["relComplementosListas"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        // Each chosen option must be one of the product's; each required group needs one, no group more than its maximum.
        static string RevisarComplementos(JObject p, List<long> elegidos)
        {
            if (elegidos.Except(Grupos(p).SelectMany(Opciones).Select(o => (long)o["ID"])).Any()) return "El complemento elegido no es de este producto.";
            foreach (var grupo in Grupos(p))
            {
                var n = Opciones(grupo).Count(o => elegidos.Contains((long)o["ID"]));
                if (n == 0 && ((bool?)grupo["obligatorio"] ?? false)) return "Debes seleccionar todos los complementos obligatorios (*).";
                if (n > ((int?)grupo["tipo_seleccion"] == 1 ? 1 : (int?)grupo["max_opciones"] ?? 0)) return "Has llegado al número máximo permitido para este complemento";
            }
            return null;
        }

        // What one unit of the line costs: the product's price plus its chosen options.
        public decimal PrecioLinea(CarritoLinea l)
        {
            if (l.id_combo != null) return Combo(l.id_combo.Value)?.precioCombo ?? 0;
            var (p, _) = Producto(l.id_producto);
            return Precio(p) + Grupos(p).SelectMany(Opciones).Where(o => l.complementos.Contains((long)o["ID"])).Sum(o => (decimal?)o["costo"] ?? 0);
        }

        public List<JObject> OpcionesElegidas(CarritoLinea l) => l.id_combo != null ? new List<JObject>() :
            Grupos(Producto(l.id_producto).Producto).SelectMany(g => Opciones(g).Where(o => l.complementos.Contains((long)o["ID"]))
                .Select(o => new JObject { ["id_complemento"] = g["ID"], ["id_complemento_resp"] = o["ID"], ["nombre"] = g["nombre"], ["descripcion"] = o["Nombre"], ["costo"] = o["costo"] })).ToList();
    }
}

namespace Velnobex.Backend.Models
{
    public partial class SeedData
    {
        public List<JObject> menus { get; set; } = new();
    }
}
