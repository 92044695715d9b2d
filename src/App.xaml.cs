/*
 * Defines the Xamarin.Forms application class; its constructor does nothing but load the markup
 * that App.xaml declares for it.
 */
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using FFImageLoading;
using FFImageLoading.Transformations;
using LiteDB;
using Newtonsoft.Json;
using Plugin.FacebookClient;
using Rg.Plugins.Popup.Services;
using Velnobex.Behaviors;
using Velnobex.Controls;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Resources;
using Velnobex.Services;
using Velnobex.Services.Responses;
using XamEffects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex
{
    public partial class App : Application
    {
        public App()
        {
            // Resources declared in App.xaml, such as application-wide styles, exist only after
            // this call returns, so code placed before it cannot look them up.
            InitializeComponent();
        }
    }
}
