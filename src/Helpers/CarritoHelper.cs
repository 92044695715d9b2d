/*
 * Builds shopping carts (Carrito) and cart lines (CarritoDetalle) from a Producto or Combo and
 * sends them through CoreController. It also wraps the cart reads in InformacionController and the
 * delete and quantity calls, reducing each to a tuple of success flag, message or data, and
 * STATUS_CODE. Every remote call returns an outer transaction whose Result is an inner
 * transaction, and both levels must report success. UpsertProduct looks in an existing cart for a
 * matching line, then either builds a new one with CreateDetail or changes the found one with
 * UpdateDetail, and resends the whole cart. Every public method except AgregarItem catches
 * exceptions and sends the stack trace to CoreController.SendLogError tagged "SendProduct".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Models.Carrito;

namespace Velnobex.Helpers
{
    public class CarritoHelper
    {
        /// <summary>
        /// Failures in this class are reported as FAILDED, never FAILED; the two are distinct
        /// members, so a caller comparing against FAILED will not match them. Only FAILDED, SUCCESS
        /// and ERROR are returned here.
        /// </summary>
        public enum STATUS_CODE
        {
            FAILDED,
            SUCCESS,
            ERROR,
            NONE,
            UNKNOWN,
            EMPTY,
            FAILED,
            USER_NOT_LOGGED,
            CONNECTION_SERVICE_ERROR,
            ErrorResponse,
            NEED_LOGIN,
            UNDIFINE,
            ELEMENT_NOT_FOUND,
            INVALID,
            ERROR_WITH_INTERNET,
            NOT_FOUND,
            ERROR_NULL,
            EXCEPTION,
            NA,
            OTROS
        }


        /// <summary>
        /// Creates a new cart for the logged-in user with exactly one line, taken from producto
        /// when it is given and otherwise from combo. If both are null, reading combo.id_sucursal
        /// throws, and the catch turns that into ERROR. SUCCESS is returned only when both
        /// transaction levels succeed.
        /// </summary>
        public static async Task<(bool isSuccess, string message, STATUS_CODE status)> CreateCarrito(Producto producto = null, Combo combo = null)
        {
            try
            {
                List<Carrito> listCarrito = new List<Carrito>();

                // The cart takes its branch (id_sucursal) from producto when present, otherwise
                // from combo, and its user from the shared AppEnvironment.MiUsuario. Creation and
                // edit times are the same local time, and nuevo = true marks the cart as not yet
                // stored.
                var carrito = new Carrito
                {
                    id_sucursal = producto == null ? combo.id_sucursal : producto.id_sucursal,
                    id_usuario = AppEnvironment.MiUsuario.id_usuario,
                    fechaCreacion = DateTime.Now,
                    fechaEdicion = DateTime.Now,
                    nuevo = true
                };
                long? id_combo = combo?.ID;
                long? id_producto = producto?.IDServer;
                // If both arguments are passed, the line carries both id_producto and id_combo,
                // but only the producto payload is filled in below, because the combo branch is an
                // else.
                var carritoDetalle = new CarritoDetalle
                {
                    id_producto = producto == null ? null : id_producto,
                    id_combo = combo == null ? null : id_combo,
                    nuevo = true
                };

                if (producto != null)
                {
                    // precioRegular and precio both come from producto.precio. costo_complementos
                    // is the sum of the complement costs, for example 10 + 5 = 15, or 0 when the
                    // list is null. costo_final stays 0 here.
                    carritoDetalle.producto = new ProductoCarrito
                    {
                        cantidad = producto.cantidad,
                        comentario = producto.comentario,
                        complementos = producto.complementosProducto == null ? new List<Complemento>() : producto.complementosProducto,
                        precioRegular = Convert.ToDouble(producto.precio),
                        precio = Convert.ToDouble(producto.precio),
                        costo_complementos = producto.complementosProducto?.Sum(complemento => complemento.costo) ?? 0,
                        costo_final = 0,
                        nuevo = true,
                        IsEditable = producto.IsEditable
                    };


                    // When complementosProducto is not null, the line holds that same list object,
                    // so this also sets nuevo on the caller's complement objects.
                    carritoDetalle.producto.complementos?.ForEach(prod => prod.nuevo = true);
                }
                else if (combo != null)
                {
                    // A combo line always starts at quantity 1, and its products are converted
                    // through combo.CastProductsCombo.
                    carritoDetalle.comboCarrito = new ComboCarrito
                    {
                        ID = combo.ID,
                        nombre = combo.nombre,
                        descripcion = combo.descripcion,
                        cantidad = 1,
                        precioCombo = Convert.ToDouble(combo.precioCombo),
                        precioRegular = Convert.ToDouble(combo.precioRegular),
                        productosCombo = combo.CastProductsCombo(combo.Productos),
                        stock = combo?.stock ?? 0,
                        vigenciaInicio = combo.vigenciaInicio,
                        vigenciaFin = combo.vigenciaFin,
                        exclusivo = combo.exclusivo,
                        nuevo = true
                    };
                }

                carrito.carritoDetalle.Add(carritoDetalle);
                listCarrito.Add(carrito);
                // The cart is sent wrapped in a single-element list. The first check below reads
                // the outer transaction's Log and the second reads the inner one's, using "" when
                // the Log is null.
                var transaction = await CoreController.SendCarrito(listCarrito);
                if (!transaction.IsSuccess())
                    return (false, transaction.Log ?? "", STATUS_CODE.FAILDED);
                if (!transaction.Result.IsSuccess())
                    return (false, transaction.Result.Log ?? "", STATUS_CODE.FAILDED);
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
                // The returned message is the raw stack trace, not a user-facing text.
                return (false, e.StackTrace ?? "", STATUS_CODE.ERROR);
            }
            return (true, "Carrito insertado correctamente", STATUS_CODE.SUCCESS);
        }


        /// <summary>
        /// Adds one line through AddItemToBasket instead of sending a whole cart. No prices are
        /// set, and each complement keeps only its id_complemento_resp. There is no try block, so
        /// exceptions reach the caller. Passing null for both arguments throws at combo.ID.
        /// </summary>
        public static async Task<(bool Success, string Message, STATUS_CODE Status)> AgregarItem(Producto producto = null, Combo combo = null)
        {
            CarritoDetalle carritoDetalle;

            if (producto != null)
            {
                // cantidad and comentario are written both on the line and on its nested
                // ProductoCarrito.
                carritoDetalle = new CarritoDetalle()
                {
                    id_producto = producto.IDServer,
                    cantidad = producto.cantidad,
                    comentario = producto.comentario,
                    producto = new ProductoCarrito
                    {
                        cantidad = producto.cantidad,
                        comentario = producto.comentario,
                        complementos = producto.complementosProducto?.ConvertAll(x => new Complemento { id_complemento_resp = x.id_complemento_resp })
                    }
                };
            }
            else
            {
                // The combo line always has quantity 1. Its comment is copied to both the line and
                // the ComboCarrito.
                carritoDetalle = new CarritoDetalle()
                {
                    id_combo = combo.ID,
                    cantidad = 1,
                    comentario = combo.comentario,
                    comboCarrito = new ComboCarrito { cantidad = 1, Comentario = combo.comentario }
                };
            }

            var transaction = await CoreController.AddItemToBasket(carritoDetalle);

            System.Console.WriteLine();
            // If the outer transaction fails, && stops before transaction.Result is read. The
            // message is the inner Log whenever an inner transaction exists, even on success, and
            // otherwise the outer Log.
            return (transaction.IsSuccess() && transaction.Result.IsSuccess(),
                    transaction.Result != null ? transaction.Result.Log : transaction.Log,
                    transaction.IsSuccess() && transaction.Result.IsSuccess() ? STATUS_CODE.SUCCESS : STATUS_CODE.FAILDED
                    );
        }

        /// <summary>
        /// Merges a product or combo into an existing cart, then resends the whole cart. A new line
        /// is added when no line with the same product IDServer or combo ID exists. Otherwise
        /// UpdateDetail decides whether to change that line or append another one.
        /// </summary>
        public static async Task<(bool isSuccess, string message, STATUS_CODE status)> UpsertProduct(Carrito carrito, Producto producto = null, Combo combo = null)
        {
            try
            {
                CarritoDetalle carritoDetalleNew = null;
                if (producto != null)
                {
                    // Find returns the first line with the same product id, whatever its
                    // complements, so a line with different complements still counts as a match
                    // here.
                    carritoDetalleNew = carrito.carritoDetalle?.Find(detalle => detalle.id_producto == producto.IDServer);
                }
                else if (combo != null)
                {
                    carritoDetalleNew = carrito.carritoDetalle?.Find(detalle => detalle.id_combo == combo.ID);
                }

                if (carritoDetalleNew == null)
                {
                    carritoDetalleNew = CreateDetail(carrito.ID, producto, combo);
                    carrito.carritoDetalle.Add(carritoDetalleNew);
                }
                else
                {
                    // UpdateDetail may leave the found line's product unchanged and append a
                    // separate line to carrito.carritoDetalle instead.
                    carritoDetalleNew = UpdateDetail(carrito, carritoDetalleNew, producto, combo);
                }
                // The cart is flagged as already stored, unlike in CreateCarrito, which sends
                // nuevo = true.
                carrito.nuevo = false;

                var transaction = await CoreController.SendCarrito(new List<Carrito>() { carrito });
                if (!transaction.IsSuccess())
                    return (false, transaction.Log ?? "", STATUS_CODE.FAILDED);
                if (!transaction.Result.IsSuccess())
                    return (false, transaction.Result.Log ?? "", STATUS_CODE.FAILDED);
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
                return (false, e.StackTrace ?? "", STATUS_CODE.ERROR);
            }
            return (true, "Producto agregado correctamente", STATUS_CODE.SUCCESS);
        }

        /// <summary>
        /// Builds an unsaved line linked to id_carrito, the same way CreateCarrito builds its line,
        /// but it also fills complementosString and does not copy IsEditable. It returns null if
        /// anything throws.
        /// </summary>
        static CarritoDetalle CreateDetail(long? id_carrito, Producto producto = null, Combo combo = null)
        {
            try
            {
                long? id_producto = producto?.IDServer;
                long? id_combo = combo?.ID;

                var carritoDetalle = new CarritoDetalle()
                {
                    id_carrito = id_carrito,
                    id_producto = producto == null ? null : id_producto,
                    id_combo = combo == null ? null : id_combo,
                    nuevo = true,
                };

                if (producto != null)
                {
                    carritoDetalle.producto = new ProductoCarrito
                    {
                        cantidad = producto.cantidad,
                        comentario = producto.comentario,
                        complementos = producto.complementosProducto == null ? new List<Complemento>() : producto.complementosProducto,
                        precioRegular = Convert.ToDouble(producto.precio),
                        precio = Convert.ToDouble(producto.precio),
                        costo_complementos = producto.complementosProducto?.Sum(comp => comp.costo) ?? 0,
                        costo_final = 0,
                        nuevo = true,
                    };


                    // Descriptions are joined with ", ", so "A" and "B" give "A, B". The list is
                    // never null at this point because of the empty-list fallback above.
                    carritoDetalle.producto.complementosString = string.Join(", ", carritoDetalle.producto.complementos.Select(comp => comp.descripcion));
                    carritoDetalle.producto.complementos?.ForEach(prod => prod.nuevo = true);

                }
                else if (combo != null)
                {
                    carritoDetalle.comboCarrito = new ComboCarrito
                    {
                        ID = combo.ID,
                        nombre = combo.nombre,
                        descripcion = combo.descripcion,
                        cantidad = 1,
                        precioCombo = Convert.ToDouble(combo.precioCombo),
                        precioRegular = Convert.ToDouble(combo.precioRegular),
                        productosCombo = combo.CastProductsCombo(combo.Productos),
                        stock = combo?.stock ?? 0,
                        vigenciaInicio = combo.vigenciaInicio,
                        vigenciaFin = combo.vigenciaFin,
                        exclusivo = combo.exclusivo,
                        nuevo = true,

                    };
                }

                return carritoDetalle;
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Applies a repeated add to a line that already exists. A product with complements that is
        /// not marked IsUpdated gets a new line, a product with no complements or marked IsUpdated
        /// has its line overwritten, and a combo has its quantity raised by one. It returns the
        /// found line, or null if anything throws.
        /// </summary>
        static CarritoDetalle UpdateDetail(Carrito carrito, CarritoDetalle carritoDetalle, Producto producto = null, Combo combo = null)
        {
            try
            {
                if (producto != null)
                {
                    // Adding the same product with complements again creates a separate cart line
                    // instead of merging. The inner check below is always true inside this branch.
                    if (producto.HasComplementosProductos && !producto.IsUpdated)
                    {
                        if (producto.HasComplementosProductos)
                        {
                            producto.complementosProducto.ForEach(comp => comp.nuevo = true);
                        }

                        // The new line is appended straight to the cart's list, and the method
                        // still returns the original line, which only gets nuevo = false.
                        var newCarritoDetalle = CreateDetail(carrito.ID, producto, combo);
                        carrito.carritoDetalle.Add(newCarritoDetalle);
                    }
                    else
                    {
                        // Reached when the product has no complements or is marked IsUpdated. The
                        // quantity is replaced, not added, so sending cantidad 3 leaves the line
                        // at 3.
                        if (producto.HasComplementosProductos)
                        {
                            // This string is built from the line's current complements before the
                            // assignment below replaces them, so it describes the previous list.
                            carritoDetalle.producto.complementosString = string.Join(", ", carritoDetalle.producto.complementos.Select(comp => comp.descripcion));
                            carritoDetalle.producto.cantidad = producto.cantidad;
                        }
                        else
                        {
                            carritoDetalle.producto.cantidad = producto.cantidad;
                        }

                        carritoDetalle.producto.comentario = producto.comentario;
                        carritoDetalle.producto.complementos = producto.complementosProducto;
                        // The complement cost is recomputed from the new list, and it is 0 when
                        // complementosProducto is null.
                        carritoDetalle.producto.costo_complementos = producto.complementosProducto?.Sum(comp => comp.costo) ?? 0;

                        carritoDetalle.producto.nuevo = false;
                    }

                }
                else if (combo != null)
                {
                    // Each repeated combo add raises the quantity by one, for example from 2 to 3,
                    // whatever quantity the caller holds.
                    carritoDetalle.comboCarrito.cantidad += 1;
                    carritoDetalle.comboCarrito.nuevo = false;
                }

                carritoDetalle.nuevo = false;
                return carritoDetalle;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the user's cart for one branch. When both transaction levels succeed, the result
        /// is SUCCESS even if no cart matches id_sucursal or the list is null, and in that case
        /// Data is null.
        /// </summary>
        public static async Task<(bool Success, Carrito Data, STATUS_CODE Status)> GetCarrito(Guid id_sucursal)
        {
            try
            {
                var transaction = await InformacionController.GetCarritoForUser(id_sucursal);

                if (transaction.IsSuccess())
                {
                    if (transaction.Result.IsSuccess())
                    {
                        // Find returns the first cart for the branch, so any later carts with the
                        // same id_sucursal are ignored.
                        var carrito = transaction.Result.Result?.Find(item => item.id_sucursal == id_sucursal);
                        return (true, carrito, STATUS_CODE.SUCCESS);
                    }
                    else
                    {
                        return (false, null, STATUS_CODE.FAILDED);
                    }
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
                return (false, null, STATUS_CODE.ERROR);
            }

            // Reached only when the outer transaction fails.
            return (false, null, STATUS_CODE.FAILDED);
        }

        /// <summary>
        /// Returns all of the user's carts. When the inner transaction fails, its Result is still
        /// returned as the list, and it may be null. An outer failure or an exception gives an
        /// empty list.
        /// </summary>
        public static async Task<(bool isSuccess, List<Carrito> lista, STATUS_CODE status)> GetCarrito()
        {
            try
            {
                var transaction = await InformacionController.GetCarrito();

                if (transaction.IsSuccess())
                {
                    if (transaction.Result.IsSuccess())
                    {
                        return (true, transaction.Result.Result, STATUS_CODE.SUCCESS);
                    }
                    else
                    {
                        return (false, transaction.Result.Result, STATUS_CODE.FAILDED);
                    }
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
                return (false, new List<Carrito>(), STATUS_CODE.ERROR);
            }

            return (false, new List<Carrito>(), STATUS_CODE.FAILDED);
        }

        /// <summary>
        /// The flag is the inner transaction's boolean, not the transaction status, so SUCCESS can
        /// come with false.
        /// </summary>
        public static async Task<(bool isSuccess, STATUS_CODE status)> DeleteDetalleCarrito(long id_detalle)
        {
            try
            {
                var transaction = await CoreController.DeleteProductoCarrito(id_detalle);

                if (transaction.IsSuccess())
                {
                    if (transaction.Result.IsSuccess())
                    {
                        return (transaction.Result.Result, STATUS_CODE.SUCCESS);
                    }
                    else
                    {
                        return (transaction.Result.Result, STATUS_CODE.FAILDED);
                    }
                }
                else
                {
                    return (transaction.Result.Result, STATUS_CODE.FAILDED);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
                return (false, STATUS_CODE.ERROR);
            }
        }

        /// <summary>
        /// Follows the same result mapping as DeleteDetalleCarrito, but removes a whole cart by
        /// id_carrito.
        /// </summary>
        public static async Task<(bool isSuccess, STATUS_CODE status)> DeleteCarrito(long id_carrito)
        {
            try
            {
                var transaction = await CoreController.DeleteCarrito(id_carrito);

                if (transaction.IsSuccess())
                {
                    if (transaction.Result.IsSuccess())
                    {
                        return (transaction.Result.Result, STATUS_CODE.SUCCESS);
                    }
                    else
                    {
                        return (transaction.Result.Result, STATUS_CODE.FAILDED);
                    }
                }
                else
                {
                    return (transaction.Result.Result, STATUS_CODE.FAILDED);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
                return (false, STATUS_CODE.ERROR);
            }
        }

        /// <summary>
        /// IsProduct picks the product or the combo quantity call. cantidad is passed through
        /// unchecked, and the flag mapping is the same as in the delete methods.
        /// </summary>
        public static async Task<(bool isSuccess, STATUS_CODE status)> UpdateCantidad(long id_detalle, int cantidad, bool IsProduct = true)
        {
            try
            {
                Transaction<Transaction<bool>> transaction;

                if (IsProduct)
                {
                    transaction = await CoreController.UpdateCantidadProducto(id_detalle, cantidad);
                }
                else
                {
                    transaction = await CoreController.UpdateCantidadCombo(id_detalle, cantidad);
                }

                if (transaction.IsSuccess())
                {
                    if (transaction.Result.IsSuccess())
                    {
                        return (transaction.Result.Result, STATUS_CODE.SUCCESS);
                    }
                    else
                    {
                        return (transaction.Result.Result, STATUS_CODE.FAILDED);
                    }
                }
                else
                {
                    return (transaction.Result.Result, STATUS_CODE.FAILDED);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
                return (false, STATUS_CODE.ERROR);
            }
        }

        /// <summary>
        /// Returns the cart's item count and total cost. It gives (false, 0, 0) when either
        /// transaction level fails or anything throws.
        /// </summary>
        public static async Task<(bool isSuccess, int cantidad, double costo)> GetInfoGeneral()
        {
            try
            {
                var transaction = await InformacionController.GetDataCarritoGeneral();

                if (transaction.IsSuccess() && transaction.Result.IsSuccess())
                {

                    return (true, transaction.Result.Result.cantidad, transaction.Result.Result.costo);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
            }

            return (false, 0, 0);
        }

        /// <summary>
        /// Works like GetInfoGeneral but reads the totals from the business-page data source.
        /// </summary>
        public static async Task<(bool isSuccess, int cantidad, double costo)> GetInfoGeneralBussinessPage()
        {
            try
            {
                var transaction = await InformacionController.GetDataCarritoBussinessPage();

                if (transaction.IsSuccess() && transaction.Result.IsSuccess())
                {

                    return (true, transaction.Result.Result.cantidad, transaction.Result.Result.costo);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(e.StackTrace.GetInfoDevice(nameof(CarritoHelper), "SendProduct"));
            }

            return (false, 0, 0);
        }
    }
}
