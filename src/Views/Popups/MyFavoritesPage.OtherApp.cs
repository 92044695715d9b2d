/*
 * Presents favorites in a popup page. Construction keeps the device screen on and binds a new
 * FavoritesVM. The static Init fades two shared elements held in Constants. LoadFavoriteProducts
 * asks vm for the current user's favorites. Exceptions from construction and from Init go to
 * GlobalErrorHandler.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Clases.GlobalErrorHandling;
using Velnobex.Clases.MGlobales;
using Velnobex.Clases.NetworkConnection;
using Velnobex.Controles.CSSKeyNames;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFavoritesPage : PopupPage
    {
        public MyFavoritesPage()
        {
            InitializeComponent();
            // KeepScreenOn stays in effect after this page closes unless something sets it back.
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;

            try
            {
                this.BindingContext = new FavoritesVM();
            }
            catch (Exception ex)
            {
                // A constructor cannot await, so the handler runs without the constructor waiting
                // for it.
                GlobalErrorHandler.HandleExceptionAsync(ex);
            }
        }

        public static async Task Init()
        {
            try
            {
                // Init needs no page instance because it only touches elements held in Constants.
                // The two fades run one after the other, with stackMainFavs first.
                await Effects.FadeOutIn(14, 15, Constants.stackMainFavs);
                await Effects.FadeOutIn(14, 15, Constants.reydMenu);
            }
            catch (Exception ex)
            {
                GlobalErrorHandler.HandleExceptionAsync(ex);
            }
        }

        private async void LoadFavoriteProducts()
        {
            try
            {
                // The id is read from AppEnvironment.MiUsuario, so a user must be set before this
                // runs. Any exception ends here with no further action.
                vm.GetFavoirteProducts(AppEnvironment.MiUsuario.id_usuario);
            }
            catch (Exception)
            {
            }
        }
    }
}
