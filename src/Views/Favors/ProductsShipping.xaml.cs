/*
 * Shows a popup where the user builds a list of product names for a shipping request, edits or
 * removes entries, and then continues to a summary. Adding and editing share one entry field and
 * one button. The button's label text acts as the mode flag, and a save updates whichever product
 * has isEditing set. On continue, the names and the comment are copied into the registration
 * object given to the constructor, each as an article with quantity 1. A shared network service
 * event switches between the main content and a no-connection view while the page is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Rg.Plugins.Popup.Services;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Models;
using Velnobex.Clases;
using Velnobex.Views.Favors;
using Velnobex.Views;
using Xamarin.Forms.Internals;
using Velnobex.Services;
using Velnobex.Controller;
using Rg.Plugins.Popup.Pages;
using Velnobex.Views.Redesign;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsShipping : PopupPage
    {
        #region Publics
        /// <summary>
        /// Nothing in this class assigns this command; TryConnection_Clicked calls it through ?. so
        /// an unset command does nothing.
        /// </summary>
        ICommand _shakeCommand;
        public ICommand ShakeCommand
        {
            get { return _shakeCommand; }
            set
            {
                // Reassigning the same command returns early, so no PropertyChanged is raised and
                // bindings are not refreshed for nothing.
                if (Equals(_shakeCommand, value))
                    return;
                _shakeCommand = value;
                OnPropertyChanged(nameof(ShakeCommand));
            }
        }

        ICommand _deleteProductCommand;
        public ICommand DeleteProductCommand
        {
            get { return _deleteProductCommand; }
            set
            {
                if (Equals(_deleteProductCommand, value))
                    return;
                _deleteProductCommand = value;
                OnPropertyChanged(nameof(DeleteProductCommand));
            }
        }

        ICommand _editProductCommand;
        public ICommand EditProductCommand
        {
            get { return _editProductCommand; }
            set
            {
                if (Equals(_editProductCommand, value))
                    return;
                _editProductCommand = value;
                OnPropertyChanged(nameof(EditProductCommand));
            }
        }

        ICommand _backCommand;
        public ICommand BackCommand
        {
            get { return _backCommand; }
            set
            {
                if (Equals(_backCommand, value))
                    return;
                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        #endregion

        #region Privates
        /// <summary>
        /// Guards against repeated taps. A handler sets its flag on entry and clears it when done,
        /// so a second tap while a popup or await is pending is ignored. BackAction is never
        /// cleared, so Back acts at most once per page instance.
        /// </summary>
        bool BackAction = false, ContinueAction = false, CancelAction = false,
             GoToHomeAction = false, AddProductAction = false;

        ProductsShippingViewModel _viewModel;

        /// <summary>
        /// The caller's registration object; Button_Clicked overwrites its comment and article list
        /// before passing the same object on to the summary page.
        /// </summary>
        EnvioClienteRegistro EnvioClienteRegistro;

        NetworkService NetworkService { get; set; } = null;

        #endregion


        public ProductsShipping(EnvioClienteRegistro envioClienteRegistro)
        {
            InitializeComponent();

            // Keeps the popup from being offset when the on-screen keyboard opens.
            HasKeyboardOffset = false;

            EnvioClienteRegistro = envioClienteRegistro;

            DeleteProductCommand = new Xamarin.Forms.Command(DeleteProduct);

            EditProductCommand = new Xamarin.Forms.Command(EditProduct);

            BackCommand = new Xamarin.Forms.Command(Back);

            // The same view model is both the binding context and the list owner that the command
            // handlers change.
            BindingContext = _viewModel = new ProductsShippingViewModel();

            NetworkService = NetworkService.Instance;

            // OnAppearing subscribes again but removes the handler first, so it stays attached
            // only once.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        private void NetworkService_NetworkListenerEvent()
        {

            // Any status other than full Internet access, including a constrained connection,
            // counts as offline and hides the main content.
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
            else
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }

        }

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            // When connected this does nothing; visibility is switched only by the network
            // listener.
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
                ShakeCommand?.Execute(null);
            else
                return;
        }

        void Back(object obj)
        {
            // The flag is never reset, so repeated back taps try to remove the page only once.
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        void DeleteProduct(object obj)
        {
            // The command parameter is the bound list item; a parameter of any other type is
            // ignored.
            if(obj is ProductsShippingViewModel.ProductoFavor productoFavor)
                _viewModel.Productos.Remove(productoFavor);
        }

        void EditProduct(object obj)
        {
            if(obj is ProductsShippingViewModel.ProductoFavor productoFavor)
            {
                // Every item is reset first so that only one is ever in edit mode. The chosen item
                // is then disabled and dimmed to 0.5 while its name sits in the entry.
                _viewModel.Productos.ForEach(p =>
                {
                    p.isEditing = false;
                    p.EnabledFrame = true;
                    p.OpacityFrame = 1;
                });

                productoFavor.EnabledFrame = false;
                productoFavor.OpacityFrame = (decimal)0.5;

                entryNameObject.Text = productoFavor.Nombre;
                // This label puts AddProduct_Tapped into save mode, so it must match the string
                // compared there.
                addProduct.Text = "Guardar cambios";

                productoFavor.isEditing = true;

                cancelEdition.IsVisible = true;
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (!ContinueAction)
            {
                ContinueAction = true;

                // An empty list shows an error and clears the guard so the user can try again.
                if(_viewModel.Productos.Count.Equals(0))
                {
                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Agrega por lo menos un articulo.", Popups.Type.Error, false));
                    ContinueAction = false;
                    return;
                }

                EnvioClienteRegistro.comentario = entryComentarios.Text;
                // The list is replaced rather than appended to, so continuing twice does not
                // duplicate articles.
                EnvioClienteRegistro.Articulos = new List<ArticuloRegistro>();

                _viewModel.Productos.ForEach(p =>
                {
                    EnvioClienteRegistro.Articulos.Add(new ArticuloRegistro
                    {
                        nombre = p.Nombre,
                        cantidad = 1
                    });
                });

                // The guard clears once the summary push completes, so the user can continue again
                // after returning.
                await PopupNavigation.Instance.PushAsync(new ResumeFavor(1, null, EnvioClienteRegistro));
                ContinueAction = false;
            }
        }

        private async void AddProduct_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!AddProductAction)
                {
                    AddProductAction = true;
                    // Save mode is detected from the button label that EditProduct sets.
                    if (addProduct.Text.Equals("Guardar cambios"))
                    {
                        if (string.IsNullOrEmpty(entryNameObject.Text))
                        {
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ingresa el nombre del producto.", Popups.Type.Error, false));
                            AddProductAction = false;
                            return;
                        }

                        // First throws InvalidOperationException if no item is flagged; the catch
                        // below then clears the guard and logs the error.
                        var producto = _viewModel.Productos.First(p => p.isEditing);
                        producto.Nombre = entryNameObject.Text;
                        producto.EnabledFrame = true;
                        producto.OpacityFrame = 1;
                        producto.isEditing = false;
                        addProduct.Text = "Agregar producto";
                        entryNameObject.Text = "";
                        AddProductAction = false;
                        cancelEdition.IsVisible = false;
                        return;
                    }

                    // In add mode a null or empty name is rejected with an alert. Duplicate names
                    // are accepted as separate items.
                    if (string.IsNullOrEmpty(entryNameObject.Text))
                    {
                        await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ingresa el nombre del producto.", Popups.Type.Error, false));
                        AddProductAction = false;
                        return;
                    }

                    // A new item starts enabled at full opacity, the same state EditProduct
                    // restores.
                    _viewModel.Productos.Add(new ProductsShippingViewModel.ProductoFavor { Nombre = entryNameObject.Text, EnabledFrame = true, OpacityFrame = 1 });
                    entryNameObject.Text = "";
                    AddProductAction = false;
                }
            }
            catch (Exception ex)
            {
                // Clearing the guard here keeps the add button usable after an exception.
                AddProductAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ProductsShipping.xaml.cs", "AddProduct_Tapped"));
            }
        }

        private void CancelEdition_Tapped(object sender, EventArgs e)
        {
            // Undoes EditProduct's visual state without changing any name, then returns the button
            // to add mode through its label.
            _viewModel.Productos.ForEach(p =>
            {
                p.isEditing = false;
                p.EnabledFrame = true;
                p.OpacityFrame = 1;
            });
            cancelEdition.IsVisible = false;
            entryNameObject.Text = "";
            addProduct.Text = "Agregar producto";
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            if (!CancelAction)
            {
                CancelAction = true;
                var popupConfirm = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu favor.");
                PopupNavigation.Instance.PushAsync(popupConfirm);

                popupConfirm.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                // Disappearing clears CancelAction whether or not the user confirmed, so cancel
                // can be tapped again.
                popupConfirm.Disappearing += Confirm_Disappearing;
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        void Confirm_ConfirmTappedEvent()
        {
            try
            {
                if (!GoToHomeAction)
                {
                    GoToHomeAction = true;

                    var _pages = new Home();
                    // Popping all popups is queued on the main thread, and the flags below are
                    // reset at once without waiting for it.
                    Device.BeginInvokeOnMainThread(async () => {
                        await PopupNavigation.Instance.TryPopAllAsync();
                    });

                    CancelAction = false;
                    GoToHomeAction = false;

                }
            }
            catch (Exception)
            {

            }
        }

        protected override void OnAppearing()
        {
            // Clears the continue guard each time the page shows again, for example after
            // returning from the summary popup.
            ContinueAction = false;
            // Removing before adding keeps one subscription even though the constructor already
            // subscribed.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing stops the shared service from calling into this page while it is
            // hidden.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            base.OnDisappearing();
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // A right swipe closes the page only on iOS; other platforms ignore the swipe.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
