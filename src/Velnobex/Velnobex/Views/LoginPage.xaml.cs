/*
 * Backs a page compiled from XAML, and constructing it only builds the visual tree defined in its
 * markup.
 */
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinFastEntry;
using Velnobex.Clases;
using Newtonsoft.Json;
using System.Net.Http;
using Velnobex.Applibrary;
using Plugin.FacebookClient;
using Plugin.FacebookClient.Abstractions;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
