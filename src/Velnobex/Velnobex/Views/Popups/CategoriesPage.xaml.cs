/*
 * Shows a popup listing branches (Sucursal items) from a paginated search passed to CategoriesVM,
 * titled with the given category text. Tapping a row or running ViewDetailCommand loads branch
 * data behind a loading popup, then opens either the branch's digital menu or its detail page.
 * ShoppingCar opens a cart tutorial or the cart popup, and when either closes the shared cart
 * button's quantity and total are rebuilt from the local DAO collections. The same rebuild runs on
 * every appearance, boolean flags block overlapping opens, and swipe handlers dismiss the page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        Transaction<PaginationClass<SearchResponse>> transaction;
        ICommand command;
        public ICommand ViewDetailCommand
        {
            get => command;
            set
            {
                // PropertyChanged is raised only when a different command instance is assigned.
                if (Equals(command, value))
                    return;
                command = value;
                OnPropertyChanged();
            }
        }
        ICommand command2;
        public ICommand ShoppingCar
        {
            get => command2;
            set
            {
                if (Equals(command2, value))
                    return;
                command2 = value;
                OnPropertyChanged();
            }
        }
        int id_girocomercial;
        public CategoriesPage(string giro, Transaction<PaginationClass<SearchResponse>> transaction, int id_girocomercial)
        {
            this.transaction = transaction;
            this.id_girocomercial = id_girocomercial;
            InitializeComponent();
            ViewDetailCommand = new Command(ViewDetail);
            ShoppingCar = new Command(OpenShoppingCar);
            BindingContext = new CategoriesVM(transaction);

            // A null category text falls back to the label "Resultados".
            lblCateforia.Text = giro ?? "Resultados";
            lstSuc.ItemSelected += LstSuc_ItemSelected;
        }
        private void LstSuc_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null fires ItemSelected again with a null item. This check
            // makes that second event do nothing, and clearing the selection lets the same row be
            // tapped again.
            if(((ListView)sender).SelectedItem != null)
            {
                ViewDetail(e.SelectedItem);
                ((ListView)sender).SelectedItem = null;
            }
        }
        public bool Carritopage = false;
        private async void OpenShoppingCar(object obj)
        {
            // The flag stops a second tap from opening another popup while the first push is still
            // awaited. It is reset once the push finishes, not when the popup closes.
            if(!Carritopage)
            {
                Carritopage = true;
                // br is true only when every cart product shares one id_sucursal. Products from
                // branches 3 and 3 give one group, so true; branches 3 and 5 give two groups, so
                // false; an empty cart gives zero groups, so false.
                var br = ProductoDAO.Instance.Collection.FindAll()
                    .ToList()
                    .GroupBy(x => x.id_sucursal)
                    .Select(group => new { Key = group.Key, List = group.ToList() }).ToList().Count.Equals(1);
                if (br && App.ShowTutorialCarrito)
                {
                    ToolTips.CarritoTutorial shoppingCarTuto = new ToolTips.CarritoTutorial();
                    await Task.Delay(1000);
                    await PopupNavigation.Instance.PushAsync(shoppingCarTuto);
                    // Whichever popup is shown, its Disappearing event refreshes the cart button
                    // once it closes.
                    shoppingCarTuto.Disappearing += ShoppingCarPage_Disappearing;
                }
                else
                {
                    ShoppingCarV2 shoppingCarPage = new ShoppingCarV2();
                    await PopupNavigation.Instance.PushAsync(shoppingCarPage);
                    shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;
                }
                Carritopage = false;
            }
        }
        /// <summary>
        /// Builds a scale animation that enters and leaves from the top, scaled 1.2, over 600 ms
        /// each way with spring easing and no background animation.
        /// </summary>
        private Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation scaleAnimationBottom()
        {



            return new Rg.Plugins.Popup.Animations.ScaleAnimation()
            {



                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,



                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,



                ScaleIn = 1.2,



                ScaleOut = 1.2,



                DurationIn = 600,



                DurationOut = 600,



                EasingIn = Easing.SpringIn,



                EasingOut = Easing.SpringOut,



                HasBackgroundAnimation = false



            };



        }
        private void ShoppingCarPage_Disappearing(object sender, System.EventArgs e)
        {
            SetProductsValue();
        }
        private void SetProductsValue()
        {
            var productosCarrito = ProductoDAO.Instance.Collection.FindAll().ToList();
            var combosCarrito = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();
            var descCarrito = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList();
            // Quantity counts single products, combos and discount bundles together.
            App.carritoButtonData.Cantidad = $"{productosCarrito.Sum(x => x.cantidad) + combosCarrito.Sum(x => x.Cantidad) + descCarrito.Sum(x => x.Cantidad)}";
            // Products add their stored import. Combos add price times quantity. Each discount
            // bundle adds the sum of its items' precioDescuento times cantidad, multiplied by the
            // bundle count: items 10×2 and 5×1 give 25, and two bundles give 50. The result is
            // formatted as currency for the current culture.
            App.carritoButtonData.Total = (productosCarrito.Sum(x => x.import) + combosCarrito.Sum(x => x.precioCombo * x.Cantidad) + descCarrito.Sum(x => x.Productos.Sum(a => a.precioDescuento * a.cantidad) * x.Cantidad)).ToString("C");
        }
        bool OpenDetail = false;
        private async void ViewDetail(object obj)
        {
            // The guard blocks a second detail open until this one ends, whether it succeeds or
            // lands in the catch.
            if (OpenDetail)
                return;
            OpenDetail = true;
            var loader = Methods.Loader();
            try
            {

                await PopupNavigation.Instance.PushAsync(loader);
                // If obj is not a Sucursal, the next line throws and the catch shows the error
                // alert.
                var sucselected = obj as Sucursal;
                var sucursal = new SucursalClienteLogIn()
                {
                    ID = sucselected.ID,
                    id_socio = sucselected.id_socio,
                    sucursal = sucselected.sucursal,
                    telefono = sucselected.telefono,
                    foto = sucselected.foto
                };
                // Removes the API base URL plus "/" so only the relative photo path is kept: URL +
                // "/img/a.png" becomes "img/a.png".
                var saux = sucselected.foto.Replace(Services.APIService.URL + "/", string.Empty);
                sucursal.foto = saux;
                // Products are filled only on success and are used only by the detail page in the
                // non-menu case.
                var res = await InformacionController.GetSucursalInfo(sucselected.id_socio, sucselected.ID);
                if (res.IsSuccess())
                    sucursal.Productos = res.Result.Productos;

                // Branches with a menu open BusinessMenu only if the request, the inner result and
                // MenuInfo all succeed. A failed outer request shows nothing except the removal of
                // the loader.
                if (sucselected.menu)
                {
                   var res2 = await InformacionController.GetMenu(sucselected.codigoVinculacion);
                    if (res2.IsSuccess())
                    {
                        if (res2.Result.IsSuccess())
                        {
                            if (res2.Result.Result.MenuInfo != null)
                                await PopupNavigation.Instance.PushAsync(new BusinessMenu(res2.Result.Result));
                            else
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Type.Error, false));
                        }
                        else
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Type.Error, false));
                    }
                }
                else
                    await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(sucursal));
                // The destination page is pushed first, so the loader is removed from beneath it.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception)
            {
                // The failure may come before the loader was pushed or after it was removed, so it
                // is removed only if it is still on the stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("No fue posible abrir el detalle de la sucursal", Type.Error, false));
            }
            OpenDetail = false;
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Swiping up closes this popup with animation.
            if (e.Direction == SwipeDirection.Up)
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        protected override void OnAppearing()
        {
            // Refreshes the cart button each time the page appears, so changes made elsewhere are
            // reflected.
            SetProductsValue();
            base.OnAppearing();
        }

        private async void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e)
        {
            // A right swipe closes the page only on iOS.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
