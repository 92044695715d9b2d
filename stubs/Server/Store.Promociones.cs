// Stand-in for the Velnobex backend (not the real server): the businesses' combos and discounts (seed key promociones),
// redeemed by their short codes; a combo goes into the customer's cart of its business as one line (CarritoLinea.id_combo)
// while its stock lasts; menus opened by QR are recorded (ConsultasMenu).
using Newtonsoft.Json.Linq;
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class ComboProducto
    {
        public long id_producto { get; set; }
        public int cantidad { get; set; } = 1;
        public decimal precioCombo { get; set; }     // what one unit of the product costs inside the combo
    }

    public class ComboNegocio
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string foto { get; set; }
        public string codigo_corto { get; set; }
        public int? stock { get; set; }              // null: no limit
        public bool exclusivo { get; set; }
        public List<ComboProducto> Productos { get; set; } = new();
        public decimal precioCombo => Productos.Sum(p => p.precioCombo * p.cantidad);
    }

    public class DescuentoNegocio
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string codigo_corto { get; set; }
        public int descuento { get; set; }           // percent off each product
        public int? stock { get; set; }
        public List<long> Productos { get; set; } = new();
    }

    public partial class Store
    {
        public List<ComboNegocio> Combos { get; } = new();
        public List<DescuentoNegocio> Descuentos { get; } = new();
        public List<JObject> ConsultasMenu { get; } = new();     // MenuInterno bodies received, in order

        void CargarPromociones(SeedData seed)
        {
            Combos.AddRange(seed?.promociones?.combos ?? new());
            Descuentos.AddRange(seed?.promociones?.descuentos ?? new());
        }

        public ComboNegocio Combo(long id) { lock (Sync) return Combos.FirstOrDefault(c => c.ID == id); }

        public decimal PrecioRegular(ComboNegocio c) => c.Productos.Sum(p => Precio(Producto(p.id_producto).Producto ?? new JObject()) * p.cantidad);

        // How many units of the combo the user has in their carts.
        public int CombosEnCarrito(int? idUsuario, long idCombo)
        {
            lock (Sync)
                return Carritos.Where(c => c.id_usuario == idUsuario).SelectMany(c => c.Lineas).Where(l => l.id_combo == idCombo).Sum(l => l.cantidad);
        }

        // Units the user can still add: the stock less what is already in their carts (null: no limit).
        public int? ExistenciasCombo(int? idUsuario, ComboNegocio c) => c.stock == null ? null : Math.Max(0, c.stock.Value - CombosEnCarrito(idUsuario, c.ID));

        // Adds quantity of a combo to the user's cart of its business; null when added, else why not.
        public string AgregarComboAlCarrito(int idUsuario, long idCombo, int cantidad, string comentario, DateTime ahora)
        {
            lock (Sync)
            {
                var combo = Combo(idCombo);
                var n = combo == null ? null : Negocio(combo.id_sucursal);
                if (n == null) return "El combo no existe.";
                if (cantidad <= 0) return "La cantidad debe ser mayor a cero.";
                if (!Abierto(n, ahora)) return "Por el momento el negocio está cerrado.";
                if (ExistenciasCombo(idUsuario, combo) < cantidad) return "Por el momento ya no hay más existencias de este combo en la tienda.";
                var carrito = Carritos.FirstOrDefault(c => c.id_usuario == idUsuario && c.id_sucursal == n.ID);
                if (carrito == null)
                    Carritos.Add(carrito = new CarritoCliente { ID = ++ultimoCarrito, id_usuario = idUsuario, id_sucursal = n.ID, fechaCreacion = ahora });
                carrito.fechaEdicion = ahora;
                var linea = carrito.Lineas.FirstOrDefault(l => l.id_combo == idCombo);
                if (linea == null)
                    carrito.Lineas.Add(new CarritoLinea { ID = ++ultimaLinea, id_combo = (int)idCombo, cantidad = cantidad, comentario = comentario ?? "" });
                else
                    linea.cantidad += cantidad;
                return null;
            }
        }

        // Sets the quantity of a combo line of the user's carts; null when set, else why not.
        public string CambiarCantidadCombo(int idUsuario, long idDetalle, int cantidad)
        {
            lock (Sync)
            {
                var linea = Carritos.Where(c => c.id_usuario == idUsuario).SelectMany(c => c.Lineas).FirstOrDefault(l => l.ID == idDetalle && l.id_combo != null);
                if (linea == null) return "El combo no está en tu carrito.";
                if (cantidad <= 0) return "La cantidad debe ser mayor a cero.";
                var combo = Combo(linea.id_combo.Value);
                if (combo.stock != null && cantidad > combo.stock.Value - (CombosEnCarrito(idUsuario, combo.ID) - linea.cantidad))
                    return "La cantidad deseada es mayor a la cantidad disponible por el negocio para este combo";
                linea.cantidad = cantidad;
                return null;
            }
        }

        // Combo as the client reads it (Combo, with ComboCliente's sucursal and codigo_corto); stock is the business's.
        public JObject ComboJson(ComboNegocio c)
        {
            var n = Negocio(c.id_sucursal);
            return JObject.FromObject(new
            {
                c.ID, c.id_sucursal, c.nombre, sucursal = n?.sucursal, c.descripcion, c.foto, precioCombo = c.precioCombo + 0.00m, precioRegular = PrecioRegular(c) + 0.00m,
                c.stock, vigente = true, c.exclusivo, id_socio = 0, c.codigo_corto, activo = true,
                Fotos = c.foto == null ? new List<object>() : new List<object> { new { ID = c.ID, id_combo = c.ID, c.foto } },
                Codigos = new[] { new { id_combo = c.ID, codigo = c.codigo_corto, c.codigo_corto } },
                Productos = c.Productos.Select(p =>
                {
                    var prod = Producto(p.id_producto).Producto ?? new JObject();
                    return new
                    {
                        id_combo = c.ID, p.id_producto, c.id_sucursal, nombreProducto = (string)prod["nombre"], descripcion = (string)prod["descripcion"],
                        precioRegular = Precio(prod), p.precioCombo, p.cantidad, foto = (string)prod["foto"],
                    };
                }).ToList(),
            });
        }

        // Descuento as the client reads it.
        public JObject DescuentoJson(DescuentoNegocio d) => JObject.FromObject(new
        {
            d.ID, d.id_sucursal, id_socio = 0, d.nombre, d.descripcion, d.descuento, d.stock, vigente = true, exclusivo = false, activo = true,
            Codigos = new[] { new { id_descuento = d.ID, codigo = d.codigo_corto, d.codigo_corto } },
            Productos = d.Productos.Select(id =>
            {
                var prod = Producto(id).Producto ?? new JObject();
                return new
                {
                    id_descuento = d.ID, id_producto = id, d.descuento, nombreProducto = (string)prod["nombre"], precioRegular = Precio(prod),
                    precioDescuento = Math.Round(Precio(prod) * (100 - d.descuento) / 100, 2), cantidad = 1,
                };
            }).ToList(),
        });
    }
}

namespace Velnobex.Backend.Models
{
    public class PromocionesSeed
    {
        public List<ComboNegocio> combos { get; set; } = new();
        public List<DescuentoNegocio> descuentos { get; set; } = new();
    }

    public partial class SeedData
    {
        public PromocionesSeed promociones { get; set; }
    }
}
