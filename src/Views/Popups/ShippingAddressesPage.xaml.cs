/*
 * A popup that lists the customer's saved shipping addresses from its AddressVM binding context
 * and lets the user mark one as favorite, open the address form to add or edit one, and delete one
 * after confirmation. Favorite and delete calls go through CoreController while a loader popup is
 * shown, then reassign vm.Direcciones so the bound list redraws. The add and edit paths share
 * btnOpenAddessFormEnabled and App.isPageOpen as guards against pushing a second form. The form's
 * AddressSavedEvent runs UpdateListData, which reloads the list when asked and re-enables the form
 * buttons, and OnAppearing clears the open flags.
 */
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingAddressesPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Taken from the BindingContext set in XAML; the constructor needs it to be an AddressVM,
        /// because a failed cast leaves it null and reading vm.Direcciones then throws.
        /// </summary>
        AddressVM vm;
        /// <summary>
        /// Exposed as properties with change notification so XAML item templates can bind to them;
        /// the setter skips the notification when the same instance is assigned again.
        /// </summary>
        public ICommand FavoriteAddressCommand
        {
            get => favoriteAddressCommand;
            set
            {
                if (Equals(favoriteAddressCommand, value)) return;
                favoriteAddressCommand = value;
                OnPropertyChanged(nameof(FavoriteAddressCommand));
            }
        }

        public ICommand EditAddressCommand
        {
            get => editAddressCommand;
            set
            {
                if (Equals(editAddressCommand, value)) return;
                editAddressCommand = value;
                OnPropertyChanged(nameof(EditAddressCommand));
            }
        }

        ICommand favoriteAddressCommand, editAddressCommand;
        List<DireccionCliente> direcciones;
        /// <summary>
        /// Blocks a second FavoriteAddress update from starting while one is still waiting on the
        /// server.
        /// </summary>
        bool isPageOpen;
        /// <summary>
        /// Cleared whenever a form is requested and set back to true only by UpdateListData.
        /// </summary>
        bool btnOpenAddessFormEnabled = true;
        bool isPageDelete;

        ConfirmDialog confirmDelete;

        /// <summary>
        /// Holds the address picked by a swipe, because the delete confirmation answers later
        /// through an event and needs it then.
        /// </summary>
        DireccionCliente direccionCliente;
        public ShippingAddressesPage()
        {
            InitializeComponent();

            vm = BindingContext as AddressVM;
            FavoriteAddressCommand = new Command(FavoriteAddress);
            EditAddressCommand = new Command(EditAddress);
            direcciones = vm.Direcciones;
        }

        private async void FavoriteAddress(object obj)
        {
            direcciones = vm.Direcciones;
            // The previous favorite is remembered before every flag is cleared, so it can be
            // restored if the server rejects the change.
            var favoritaAnterior = direcciones.Find(x => x.favorita);
            foreach (var d in direcciones) d.favorita = false;
            if (!isPageOpen)
            {
                isPageOpen = true;
                var direccion = obj as DireccionCliente;
                direccion.favorita = true;
                var loader = Methods.Loader();

                // The look-up by ID checks that the tapped address is still in the current list;
                // if it is not, only an error alert is shown.
                var direc = direcciones.Find(x => x.ID == direccion.ID);
                if (direc != null)
                {
                    await PopupNavigation.Instance.PushAsync(loader);
                    var result = await CoreController.UpdateAdress(direccion);
                    if (result.IsSuccess())
                    {
                        PopupNavigation.Instance.RemovePageAsync(loader);
                        isPageOpen = false;
                    }
                    else
                    {
                        direccion.favorita = false;
                        if (favoritaAnterior != null) favoritaAnterior.favorita = true;
                        PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al asignar dirección favorita.",Type.Error,false));
                        isPageOpen = false;
                        return;
                    }
                    // Assigning null and then the same list makes the property change twice, so
                    // the view picks up the new favorite flags even though the list instance is
                    // unchanged.
                    vm.Direcciones = null;
                    vm.Direcciones = direcciones;
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al asignar dirección favorita.",Type.Error,false));
                    isPageOpen = false;
                }
            }
        }

        private async void EditAddress(object obj)
        {
            if (!btnOpenAddessFormEnabled)
                return;
            // Once cleared, further add and edit taps do nothing until the form raises
            // AddressSavedEvent.
            btnOpenAddessFormEnabled = false;

            var page = new AdressSendPage(obj as DireccionCliente);
            page.AddressSavedEvent += UpdateListData;
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;
                await PopupNavigation.Instance.PushAsync(page);
            }
        }

        private async void Add_Clicked(object sender, EventArgs e)
        {
            if (!btnOpenAddessFormEnabled)
                return;
            btnOpenAddessFormEnabled = false;

            var page = new AdressSendPage(null);
            
            
            // Only the add path sets a custom animation; the edit paths open the form with its
            // default animation.
            var anim = new Rg.Plugins.Popup.Animations.ScaleAnimation();

            anim.HasBackgroundAnimation = false;
            anim.PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center;
            anim.DurationIn = 400;
            anim.PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center;
            anim.DurationOut = 400;
            anim.EasingIn = Easing.SpringIn;
            anim.EasingOut = Easing.SpringOut;
            anim.ScaleIn = 1.2;
            anim.ScaleOut = 1.2;

            page.Animation = anim;

            page.AddressSavedEvent += UpdateListData;
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;
                await PopupNavigation.Instance.PushAsync(page);
            }
        }

        /// <summary>
        /// With update true the addresses are fetched again through vm.GetAddress; in both cases
        /// the form buttons are enabled again, so the form must raise this event for them to work
        /// afterwards.
        /// </summary>
        public void UpdateListData(bool update)
        {
            if (update)
                vm.GetAddress();
            btnOpenAddessFormEnabled = true;

        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only an upward swipe closes the popup; other directions are ignored.
            if (e.Direction == SwipeDirection.Up)
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Clears both guards each time the page appears, so a favorite update or form that was
        /// blocked earlier can start again.
        /// </summary>
        protected override void OnAppearing()
        {
            isPageOpen = false;
            App.isPageOpen = false;
            base.OnAppearing();
        }

        private async void OnDelete_Invoke(object sender, EventArgs e)
        {
            if (!isPageDelete)
            {
                confirmDelete = new ConfirmDialog("¿Está seguro de eliminar esta dirección?");
                confirmDelete.Confirm += ConfirmDelete_Confirm;
                // The swiped item's CommandParameter carries the bound address.
                direccionCliente = (DireccionCliente)((SwipeItemView)sender).CommandParameter;
                await PopupNavigation.Instance.PushAsync(confirmDelete);
            }

        }

        private async void OnEdit_Invoked(object sender, EventArgs e)
        {
            if (!btnOpenAddessFormEnabled)
                return;
            btnOpenAddessFormEnabled = false;

            direccionCliente = (DireccionCliente)((SwipeItemView)sender).CommandParameter;
            var page = new AdressSendPage(direccionCliente);
            page.AddressSavedEvent += UpdateListData;
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;
                await PopupNavigation.Instance.PushAsync(page);
            }

        }

        private async void ConfirmDelete_Confirm(Evento evt)
        {
            // No only closes the dialog; Si starts the delete without awaiting it, so the dialog
            // is removed while the delete request is still running.
            switch (evt)
            {
                case Evento.No:
                    isPageDelete = false;
                    await PopupNavigation.Instance.RemovePageAsync(confirmDelete);
                    break;
                case Evento.Si:
                    DeleteAdreess(direccionCliente);
                    isPageDelete = false;
                    await PopupNavigation.Instance.RemovePageAsync(confirmDelete);
                    break;
            }
        }

        private async void DeleteAdreess(DireccionCliente direccionCliente)
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            var rst = await CoreController.DeleteAdress(direccionCliente.ID);
            // The outer result tells whether the request got a server response; the inner Result
            // tells whether the server accepted the deletion, and its Log becomes the error text
            // when it did not.
            if (rst.IsSuccess())
            {
                if (rst.Result.IsSuccess())
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);

                    direcciones = vm.Direcciones;
                    // The address is removed from the view's list and from
                    // AppEnvironment.MiUsuario.Direcciones so both in-memory copies stay in step.
                    direcciones.Remove(direccionCliente);
                    vm.Direcciones = null;
                    vm.Direcciones = direcciones;

                    AppEnvironment.MiUsuario.Direcciones.Remove(direccionCliente);

                    // When the last address is gone, every record in the local LiteDB address
                    // collection is deleted and this popup closes.
                    if (vm.Direcciones.Count == 0)
                    {
                        DireccionClienteDAO.Instance.Collection.Delete(LiteDB.Query.All());
                        await PopupNavigation.Instance.RemovePageAsync(this);
                    }
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(rst.Result.Log, Type.Error,false));
                }
                
            }
            else
            {
                PopupNavigation.Instance.RemovePageAsync(loader);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor",Type.Error,false));
            }
        }
    }
}
