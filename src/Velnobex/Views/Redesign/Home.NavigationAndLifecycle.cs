using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels.Redesign;
using Velnobex.Views.Chat;
using Velnobex.Views.Favors;
using Velnobex.Views.Popups;
using Velnobex.Views.Popups.Notify;
using Velnobex.Views.Redesign.Popups;
using Velnobex.Views.Taxi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Opens BusinessTurnsPage for the tapped activity. The validateType guard stays closed
        /// until that page disappears, or until an exception reopens it, so repeated taps cannot
        /// push a second copy.
        /// </summary>
        private async void ViewAll(object obj)
        {
            try
            {
                if (!validateType)
                {
                    return;
                }

                validateType = false;
                ComercialActivityUI activity = obj as ComercialActivityUI;
                if (activity == null)
                {
                    return;
                }

                // The title and ID come from the view model's configured activity with the same
                // ID. If the list is null or has no match, the page gets an empty title and ID 0,
                // but the tapped item's own GirosComerciales are still passed.
                ComercialActivityUI activityConfig = vm.ActividadesComerciales?.Find(act => act.ID == activity.ID);
                BusinessTurnsPage viewAll = new BusinessTurnsPage(
                    activityConfig?.Actividad ?? string.Empty,
                    activityConfig?.ID ?? 0,
                    activity.GirosComerciales,
                    vm.Direccion
                    );
               // This is the only place the guard reopens on success, and it happens after the
               // pushed page closes. Totals are refreshed first so the home counters reflect
               // changes made there.
               viewAll.Disappearing += (sender, e) => {
                  UpdateTotalsEvent?.Invoke();
                  validateType = true;
               };
                await Navigation.PushAsync(viewAll);
            }
            catch (Exception exeption)
            {
                // Reopened here because the Disappearing handler was never attached or will never
                // fire. Without this, all guarded taps would stay blocked.
                validateType = true;
                await CoreController.SendLogError(Methods.GetInfoDevice(exeption.StackTrace, "Home.xaml.cs", "ViewAll"));
            }
        }

        /// <summary>
        /// Shows the chat badge only when both the outer call and the inner result succeed and the
        /// count is above zero. Any failure or exception leaves the icon as it was.
        /// </summary>
        private async void GetNumMsjs()
        {
            try
            {
                Clases.Transaction<
                    Clases.Transaction<int>
                > resp = await Controller.InformacionController.GetNumMsjs();
                if (resp.IsSuccess() && resp.Result.IsSuccess())
                {
                    if(resp.Result.Result > 0)
                    {
 
                        menu.UpdateIconChat(true);

                    }
                    else {
                        menu.UpdateIconChat(false);
                    }
                }
                Console.WriteLine(resp);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Guests get the invitation popup instead of search. The guard is reopened on every path,
        /// including exceptions, so search can be opened again right after the push returns.
        /// </summary>
        async void Search()
        {
           
            try{
              if (!validateType)
                {
                    return;
                }

                validateType = false;
                if (Clases.AppEnvironment.UserInvitado)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    validateType = true;
                    return;
                }

                ResultSearchPage resultSearch = new ResultSearchPage(Direccion.latitud, Direccion.longitud);
                resultSearch.Disappearing += (sender, e) => {
                    validateType = true;
                    UpdateTotalsEvent?.Invoke();
                };
                await PopupNavigation.Instance.PushAsync(resultSearch, true);
                validateType = true;
            }catch(Exception e){
            }
            // Runs after the try and after the catch, so a failed push never leaves the guard
            // closed.
            validateType = true;
            
        }

       

        /// <summary>
        /// Maps a 0–10 rating to five stars, with each star covering two points and no half stars:
        /// stars = (calificacion + 1) / 2 in integer division. For example, 7 gives 4 full stars.
        /// Zero, negatives and values above 10 show all empty.
        /// </summary>
        internal void SetQualifySucursal(Sucursal sucursal, int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 2:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 3:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 4:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 5:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 6:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 7:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_empty";
                    break;
                case 8:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_empty";
                    break;
                case 9:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_full";
                    break;
                case 10:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_full";
                    break;
                default:
                    sucursal.star1 = "star_empty";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
            }
        }
        /// <summary>
        /// Guests may only stay on "Inicio". Any other item shows the invitation popup and the
        /// selection is forced back to "Inicio".
        /// </summary>
        async void menu_SelectedItemChanged(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
           if (!validateType)
            {
                return;
            }

            validateType = false;

            if (Clases.AppEnvironment.UserInvitado)
            {
                if ((e.SelectedItem as string).Equals("Inicio"))
                {
                    validateType = true;
                    return;
                }
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                validateType = true;
                menu.ItemSelected = "Inicio";
                return;
            }
           // Each case first looks for an open popup of the same type and breaks without pushing
           // if one exists, so a menu item never stacks a duplicate.
           switch (e.SelectedItem as string)
           {
               case "Mensajes":
               if(PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(ChatListV2))  != null){
                        break;
               }
               ChatListV2 chat = new ChatListV2(vm.Direccion);
               chat.Animation = ChatListPageAnimation();
               // The named handler also refreshes the unread count when the chat list closes. The
               // other cases only reset the selection and App.Vista and refresh totals.
               chat.Disappearing += ChatList_Disappearing;
               await PopupNavigation.Instance.PushAsync(chat, true);
               validateType = true;
               break;
               case "Pedidos":
               if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(MyOrdersPage)) != null){
                   break;
               }
               MyOrdersPage myOrders = new MyOrdersPage(false);
               myOrders.Animation = orderPageAnimation();
               myOrders.Disappearing += (a, i) => {
               menu.ItemSelected = "Inicio";
               App.Vista = "Home";
               UpdateTotalsEvent?.Invoke();
               };
               await PopupNavigation.Instance.PushAsync(myOrders, true);
               validateType = true;
               break;
               case "Favoritos":
               if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(MyFavoritesPage)) != null){
                   break;
               }
               MyFavoritesPage myFavorites = new MyFavoritesPage(Clases.AppEnvironment.MiUsuario.id_usuario);
               myFavorites.Animation = favAnimation();
               myFavorites.Disappearing += (l, o) => {
               menu.ItemSelected = "Inicio";
               App.Vista = "Home";
               UpdateTotalsEvent?.Invoke();
               };
               await PopupNavigation.Instance.PushAsync(myFavorites, true);
               validateType = true;
               break;
                case "Promos":
                if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(PopUpPromotions)) != null){
                    break;
                }
                PopUpPromotions popUpPromotions = new PopUpPromotions();
                popUpPromotions.Disappearing += (p, r) => {
               menu.ItemSelected = "Inicio";
               App.Vista = "Home";
               UpdateTotalsEvent?.Invoke();
               };
               await PopupNavigation.Instance.PushAsync(popUpPromotions, true);
               validateType = true;
                break;
           }

           // Reached by every case, by duplicate hits and by unmatched items, so the guard never
           // stays closed after a menu selection.
           validateType = true;
        }

        /// <summary>
        /// The order of checks matters: guest, then the service not yet offered in the zone, then
        /// which screen to open.
        /// </summary>
        async void Favor_Tapped(System.Object sender, System.EventArgs e)
        {
           try{
            if (!validateType)
                {
                    return;
                }

                    validateType = false;
                    if (Clases.AppEnvironment.UserInvitado)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                        validateType = true;
                        return;
                    }
                    if (vm.FavorComingSoon)
                    {
                        await PopupNavigation.Instance.PushAsync(new NotifyDialog("Lo sentimos, este servicio no se encuentra disponible en tu zona", "ic_error"), true);
                        validateType = true;
                        return;
                    }
                    // The service list comes from the locally stored configuration for the current
                    // IdSocio. A missing record makes servicios null, and then the comparison with
                    // true sends execution to the else branch.
                    var servicios = Velnobex.DAO.ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == Clases.AppEnvironment.IdSocio)?.listaServicios;
                    // FavorsMain opens only when service types 3 and 4 are both active. Otherwise
                    // a DirectionsShipping popup opens, but only if no DirectionsShipping page is
                    // already in the main navigation stack.
                    if (servicios?.Exists(x => x.idTipoServicio == 3 && x.activo) == true && servicios.Exists(x => x.idTipoServicio == 4 && x.activo))
                        await Navigation.PushAsync(new FavorsMain());
                    else if (Application.Current.MainPage.Navigation.NavigationStack.ToList().Find(x => x.GetType() == typeof(DirectionsShipping)) == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new DirectionsShipping(), true);
                        validateType = true;
                    }
            }catch(Exception exep){
                
            }
           // Reopens the guard after every branch and after exceptions.
           validateType = true;
        }

        /// <summary>
        /// Does not use the validateType guard. Duplicate TaxiOptions popups are prevented only by
        /// the popup-stack check below.
        /// </summary>
        async void Taxi_Tapped(System.Object sender, System.EventArgs e)
        {
            if (Clases.AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                return;
            }

            if (vm.TaxisComingSoon)
            {
                await PopupNavigation.Instance.PushAsync(new NotifyDialog("Lo sentimos, este servicio no se encuentra disponible en tu zona", "ic_error"), true);
                return;
            }
            if (PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(TaxiOptions)) == null)
            {
                await PopupNavigation.Instance.PushAsync(new TaxiOptions(), true);
            }
        }

        async void Menu_Tapped(System.Object sender, System.EventArgs e)
        {
            try{
                if (!validateType)
                {
                    return;
                }
                validateType = false;
                    // On Android only, a 100 ms vibration gives tap feedback. Menu_Disappearing
                    // later refreshes the header, since the menu can change the user's photo or
                    // name.
                    if (Device.RuntimePlatform == "Android")
                        Xamarin.Essentials.Vibration.Vibrate(TimeSpan.FromMilliseconds(100));
                    MenuPage menupage = new MenuPage(vm.Direccion);
                    menupage.Animation = new Rg.Plugins.Popup.Animations.ScaleAnimation{
                         PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                         PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                         ScaleIn = 1.2,
                         ScaleOut = 1.2,
                         DurationIn = 400,
                         DurationOut = 400,
                         EasingIn = Easing.SpringIn,
                         EasingOut = Easing.SpringOut,
                         HasBackgroundAnimation = false
                    };
                    menupage.Disappearing += Menu_Disappearing;
                    await PopupNavigation.Instance.PushAsync(menupage, true);
                    validateType = true;

            }catch(Exception ex){
                
            }
            validateType = true;

        }

           

        /// <summary>
        /// The guest and connectivity checks come before the guard, so those early returns never
        /// close it. Once closed, the guard reopens only when the cart popup disappears.
        /// </summary>
        async void GoToShop_Tapped(System.Object sender, System.EventArgs e)
        {
            if (Clases.AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                return;
            }
            if (networkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                return;
            }
            if (!validateType)
            {
                return;
            }

            validateType = false;
            ShoppingCarV2 shoppingCar = new ShoppingCarV2();
            shoppingCar.Disappearing += (s, args) => {
                validateType = true;
                UpdateTotalsEvent?.Invoke();
            };
            await PopupNavigation.Instance.PushAsync(shoppingCar, true);

        }

        /// <summary>
        /// Only the first selected item is used. An empty selection just closes and reopens the
        /// guard.
        /// </summary>
        async Task Sucursal_SelectionChangedAsync(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            if (!validateType)
            {
                return;
            }

            validateType = false;

            var selectedItem = e.CurrentSelection;
            if (selectedItem.Count > 0)
            {
                var item = selectedItem[0];
                ViewSucursal(item);
                validateType = true;
            }
            validateType = true;
        }

        /// <summary>
        /// A true return tells Xamarin.Forms the press was handled, so this reports the opposite of
        /// what the base class decided.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return !base.OnBackButtonPressed();
        }

        /// <summary>
        /// Runs on every return to the page. It resumes the banner carousel, marks App.Vista as
        /// "Home", calls HandlerMessages and refreshes the unread count and the user header.
        /// </summary>
        protected override void OnAppearing()
        {
            caroucelRunning = true;
            App.Vista = "Home";
            HandlerMessages();
            GetNumMsjs();

            // Not awaited. The header fills in after OnAppearing has already returned.
            DataUserAsync();
            if (AppEnvironment.LogInCliente?.Anuncio != null)
                ViewModels.HomeVM.ShowAnuncio();
            HomePage.ShowPageFromNotification();
            base.OnAppearing();
        }

       /// <summary>
       /// Removes this page's "RefreshListHome" subscription. Setting caroucelRunning to false
       /// pauses the banners without stopping the timer.
       /// </summary>
       protected override void OnDisappearing()
        {
           MessagingCenter.Unsubscribe<string>(this, "RefreshListHome");
            caroucelRunning = false;
            caroucelRunning = false;
        }


        private void ChatList_Disappearing(object sender, EventArgs e)
        {
           menu.ItemSelected = "Inicio";
           GetNumMsjs();
           App.Vista = "Home";
        }

        /// <summary>
        /// Reopens the guard before anything else, so the guard is released even when there is no
        /// user. For manual registrations the photo is a path relative to APIService.URL; otherwise
        /// foto is used as given.
        /// </summary>
        private async void Menu_Disappearing(object sender, EventArgs e)
        {
            try{
                validateType = true;
                if (Clases.AppEnvironment.MiUsuario == null)
                    return;

                if (Clases.AppEnvironment.MiUsuario.registroManual)
                {
                    imgUser.Source = string.IsNullOrEmpty(Clases.AppEnvironment.MiUsuario.foto) ? "ic_userdef" : APIService.URL + "/" + Clases.AppEnvironment.MiUsuario.foto;
                }
                else
                {
                    imgUser.Source = Clases.AppEnvironment.MiUsuario.foto;
                }
                // Avoids printing the surname twice when nombre already contains it. For example,
                // nombre "Ana Ruiz" with apellidos "Ruiz" gives "Hola, Ana Ruiz". A null or empty
                // apellidos also takes this branch, because every string contains "".
                if ((Clases.AppEnvironment.MiUsuario.Usuario.nombre ?? "").Contains(Clases.AppEnvironment.MiUsuario.Usuario.apellidos ?? ""))
                {
                    vm.NombreUsuario = "Hola, " + Clases.AppEnvironment.MiUsuario.Usuario.nombre;
                }
                else
                {
                    vm.NombreUsuario = "Hola, " + Clases.AppEnvironment.MiUsuario.Usuario.nombre + " " + Clases.AppEnvironment.MiUsuario.Usuario.apellidos;
                }
                UpdateTotalsEvent?.Invoke();
            }catch(Exception er){
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(er.Message, "HomePage.xaml.cs", "Menu_Disappearing"));
            }
        }

        /// <summary>
        /// Same header refresh as Menu_Disappearing, and it also reopens the guard. Here the
        /// default icon is chosen only when foto is null.
        /// </summary>
        public async Task DataUserAsync(){
            try{
                validateType = true;
                if (Clases.AppEnvironment.MiUsuario == null)
                    return;

                if (Clases.AppEnvironment.MiUsuario.registroManual){
                    if(Clases.AppEnvironment.MiUsuario.foto != null){
                         imgUser.Source = Services.APIService.URL + "/" + Clases.AppEnvironment.MiUsuario.foto;
                    }
                    else{
                        imgUser.Source = "ic_userdef";
                    }
                   
                }
                else
                {
                    imgUser.Source = Clases.AppEnvironment.MiUsuario.foto;
                }
                if ((Clases.AppEnvironment.MiUsuario.Usuario.nombre ?? "").Contains(Clases.AppEnvironment.MiUsuario.Usuario.apellidos ?? ""))
                {
                    vm.NombreUsuario = "Hola, " + Clases.AppEnvironment.MiUsuario.Usuario.nombre;
                }
                else
                {
                    vm.NombreUsuario = "Hola, " + Clases.AppEnvironment.MiUsuario.Usuario.nombre + " " + Clases.AppEnvironment.MiUsuario.Usuario.apellidos;
                }
                UpdateTotalsEvent?.Invoke();
            }catch(Exception e){
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(e.Message, "HomePage.xaml.cs", "DataUserAsync"));
            }
        }

        /// <summary>
        /// The three popup animations differ only in direction: chat enters from the left, orders
        /// from the bottom and favorites from the top. All use a 1.2 scale, 400 ms, spring easing
        /// and no background animation.
        /// </summary>
        Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation ChatListPageAnimation(){
            Rg.Plugins.Popup.Animations.ScaleAnimation animation = new Rg.Plugins.Popup.Animations.ScaleAnimation{
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
           };
           return animation;
        }

        Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation orderPageAnimation(){
           Rg.Plugins.Popup.Animations.ScaleAnimation animation = new Rg.Plugins.Popup.Animations.ScaleAnimation{
           PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
           PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
           ScaleIn = 1.2,
           ScaleOut = 1.2,
           DurationIn = 400,
           DurationOut = 400,
           EasingIn = Easing.SpringIn,
           EasingOut = Easing.SpringOut,
           HasBackgroundAnimation = false
           };
           return animation;
        }

        Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation favAnimation(){
            Rg.Plugins.Popup.Animations.ScaleAnimation animation = new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };
            return animation;
        }
        void MenuPage_Disappearing(object sender, EventArgs e)
        {
            UpdateTotalsEvent?.Invoke();
        }
        /// <summary>
        /// Each call starts a new timer, firing every 5 s, or 8 s on Android.
        /// </summary>
        void ActionCarousel()
        {
            try
            {
                int seconds = 5;
                if (Device.RuntimePlatform == Device.Android)
                {
                    seconds = 8;
                }
                Device.StartTimer(TimeSpan.FromSeconds(seconds), () =>
                {
                    // Returning false ends the timer for good, so a missing vm or cvBanners stops
                    // rotation until ActionCarousel is called again.
                    if (vm == null || cvBanners == null)
                        return false;
                    // While paused, returning true keeps the timer alive without moving the
                    // banner, so resuming needs no new timer.
                    if (caroucelRunning == false)
                        return true;

                    if (vm?.Publicidad != null && vm.Publicidad.Count > 0)
                    {
                        // Wraps to the first banner. For example, with Count 3, positions go 0, 1,
                        // 2, 0.
                        cvBanners.Position = (cvBanners.Position + 1) % vm.Publicidad.Count;
                    }
                    return true; // True = Repeat again, False = Stop the timer
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shakes only while there is still no internet access. When connected, the tap does
        /// nothing.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (networkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }

        /// <summary>
        /// Shows the tutorial popup only if the guard is open, and closes the guard while the push
        /// is running.
        /// </summary>
        async void ShowTutorial(
      object obj)
        {
            if (validateType)
            {
                validateType = false;
                await PopupNavigation.Instance.PushAsync(new TutorialV4(
                ), true);
                validateType = true;
            }
            validateType = true;
        }
    }
}
