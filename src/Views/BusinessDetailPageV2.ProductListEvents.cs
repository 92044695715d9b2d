/*
 * Handles the business detail page's cart summary, product adds, category jumps and leaving the
 * page. SetProductsValue rebuilds the cart count and total from the three local cart collections
 * (products, combos, discounts). AddProduct, OnAppearing and both detail-page disappearing
 * handlers call it after the cart may have changed. Exceptions in the async helpers are caught and
 * sent to CoreController.SendLogError rather than rethrown. Leaving the page, by tap, back button
 * or iOS right swipe, removes it from the navigation stack directly.
 */
using Acr.UserDialogs;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Velnobex.ViewModels;
using System;
using System.Linq;
using System.Net.Http;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageCircle.Forms.Plugin.Abstractions;
using Sharpnado.Shadows;
using Device = Xamarin.Forms.Device;
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage2 : ContentPage
    {
        /// <summary>
        /// Because the try block has no await, both labels are set before the call returns. The
        /// total adds each product's Importe, each combo's precioCombo times its Cantidad, and for
        /// each discount the sum of precioDescuento times cantidad over its products, times the
        /// discount's Cantidad. Example: Importe 50, one combo at 30 ×2 = 60, and one discount
        /// holding 10×1 and 5×2 (=20) taken ×3 = 60, gives 170 in the current culture's currency
        /// format.
        /// </summary>
        async void SetProductsValue()
        {
            try
            {
                var _producto = ProductoDAO.Instance.Collection.FindAll().ToList<Producto>();
                var combos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList<ComboShoppingCar>();
                var descuentos = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList<DescuentoShoppingCar>();
                lblCantidad.Text = $"{_producto.Sum(x => x.cantidad) + combos.Sum(x => x.Cantidad) + descuentos.Sum(x => x.Cantidad)}";
#pragma warning disable CS0618 // El tipo o el miembro están obsoletos
                lblTotal.Text = (_producto.Sum((x) => x.Importe) + combos.Sum((x) => x.precioCombo * (decimal)x.Cantidad) + descuentos.Sum((x) => x.Productos.Sum(a => a.precioDescuento * (decimal)a.cantidad) * (decimal)x.Cantidad)).ToString("C");
#pragma warning restore CS0618 // El tipo o el miembro están obsoletos

            }
            catch(Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "SetProductsValue"));
            }
        }
        /// <summary>
        /// A cart line is matched by IDServer, the server product ID, not by the fresh GUID. When a
        /// match exists only its cantidad grows (stored 2 plus 3 becomes 5), and the newly built
        /// Producto is discarded. Totals are refreshed before the success popup is awaited.
        /// </summary>
        async void AddProduct(SucursalProducto _producto, int cantidad)
        {
            try
            {
                var id = Guid.NewGuid().ToString();
                Producto producto = new Producto
                {
                    _ID = id,
                    IDServer = _producto.ID,
                    idProducto = _producto.idProducto,
                    id_sucursal = _producto.id_sucursal,
                    nombre = _producto.nombre,
                    descripcion = _producto.descripcion,
                    id_categoria = _producto.id_categoria,
                    precio = _producto.precio,
                    stock = _producto.stock,
                    calificacion = _producto.calificacion,
                    foto = _producto.foto,
                    id_socio = _producto.id_socio,
                    comentario = _producto.comentario,
                    cantidad = cantidad
                };
                var productoGuardado = ProductoDAO.Instance.Collection.FindOne(x => x.IDServer == producto.IDServer);
                if (productoGuardado == null)
                {
                    ProductoDAO.Instance.Collection.Insert(producto);
                }
                else
                {
                    productoGuardado.cantidad = productoGuardado.cantidad + cantidad;
                    ProductoDAO.Instance.Collection.Update(productoGuardado);
                }

                SetProductsValue();
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Popups.Type.Success, false));

            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProduct"));
            }
        }
        private void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {

        }
        private void segment_SelectedItemChangedInfoBar(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem.GetType() == typeof(Categorias))
            {
                var producto = (e.SelectedItem as Categorias).SucursalProductos.FirstOrDefault();
                if (producto != null)
                {
                    // Both list handlers are detached while the animated scroll runs and
                    // reattached after one second; the timer returns false, so it fires once.
                    listMain.ItemAppearing -= ListMain_ItemAppearing1;
                    listMain.Scrolled -= ScrollParallax_Scrolled;
                    listMain.ScrollTo(producto, ScrollToPosition.Center, animated: true);
                    Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                    {
                        // Removing before adding keeps ItemAppearing attached once even if another
                        // selection's timer already restored it.
                        listMain.ItemAppearing -= ListMain_ItemAppearing1;
                        listMain.ItemAppearing += ListMain_ItemAppearing1;
                        listMain.Scrolled += ScrollParallax_Scrolled;
                        return false;
                    });
                }

            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var Navigation = this.Navigation;
            // Removes this page from the navigation stack directly instead of popping it.
            Navigation.RemovePage(this);
        }
        protected override bool OnBackButtonPressed()
        {
            TapGestureRecognizer_Tapped(null, null);
            // Returns the negation of the base result after removing the page; a true result tells
            // the platform the back press was handled.
            return !base.OnBackButtonPressed();
        }
        protected override void OnAppearing()
        {
            // Refreshes the cart summary each time the page shows, so cart changes made elsewhere
            // appear here.
            SetProductsValue();
            App.isPageOpen = false;
            base.OnAppearing();
        }
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
        async void DetalleProducto(SucursalProducto producto, object sender)
        {

        }
        private void PageDetail_Disappearing1(object sender, EventArgs e)
        {
            SetProductsValue();
            App.isPageOpen = false;
        }
        private void GoTopEventListener(object sender, EventArgs e)
        {
            // Scrolls to the first product of the first group, passing the group because the list
            // is grouped; nothing happens when there are no groups.
            var categoria = vm.Groups.FirstOrDefault();
            if (categoria != null)
                listMain.ScrollTo(categoria.SucursalProductos.FirstOrDefault(), categoria.SucursalProductos, ScrollToPosition.Center, animated: true);
        }
        private void btnTryConnection_Clicked(object sender, EventArgs e)
        {

        }
        private void PageDetail_Disappearing(object sender, EventArgs e)
        {
            SetProductsValue();
            App.isPageOpen = false;
        }
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {

            if (e.Direction == SwipeDirection.Right)
            {
                // A right swipe leaves the page only on iOS; on other platforms it is ignored.
                if (Device.RuntimePlatform == "iOS")
                {
                    var Navigation = this.Navigation;
                    Navigation.RemovePage(this);
                }
            }
        }
    }
}
