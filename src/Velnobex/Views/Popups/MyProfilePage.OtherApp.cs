/*
 * Builds a profile popup: creates its view model against the page's Navigation, copies the
 * logged-in user's phone, name and birthday into the label, entry and date picker and into the
 * matching view model properties, then registers an entry handler with three colors.
 */
using LeoJHarris.FormsPlugin.Handlers;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using Velnobex.Controls;
using Velnobex.Services;
using Velnobex.Handlers;
using Velnobex.Models;
using Velnobex.Models.Request;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.MyProfileViewModel;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfilePage : PopupPage
    {
        #region private properties
        private MyProfileViewModel viewModel { get; set; }
        #endregion
        #region constructors
        public MyProfilePage()
        {
            InitializeComponent();
            AsyncLoad();
        }
        #endregion
        #region methods
        private async void AsyncLoad()
        {
            // The view model must exist before SetData runs, because SetData reads UserLogin from
            // it.
            BindingContext = viewModel = new MyProfileViewModel(Navigation);

            SetData();
            await ClearHandler();
        }

        private async System.Threading.Tasks.Task ClearHandler()
        {
            // Everything before the first await runs synchronously inside the constructor, so
            // awaiting this delay makes the handler registration happen only after the constructor
            // has returned.
            await System.Threading.Tasks.Task.Delay(1);
            EnhancedEntryHandler.RegisterHandler(Color.Red, Color.Blue, Color.Transparent);
        }

        private void SetData()
        {
            lblTelefono.Also(x => { x.Text = viewModel.UserLogin.PhoneNumber; viewModel.Number = viewModel.UserLogin.PhoneNumber; });
            entryUsuario.Also(x => { x.Text = viewModel.UserLogin.Name; viewModel.Name = viewModel.UserLogin.Name; });
            // When the user has no birthday, the date picker and the view model's Birthday are
            // left untouched.
            if (viewModel.UserLogin.Birthday != null)
                dateNacimiento.Also(x => { x.Date = viewModel.UserLogin.Birthday; viewModel.Birthday = viewModel.UserLogin.Birthday; });
        }
        #endregion
    }
}
