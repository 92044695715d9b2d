/*
 * Main content page whose constructor builds the layout declared in its XAML markup; it also holds
 * a list of SucursalCategoria items that starts out empty.
 */
using Plugin.Media;
using Velnobex.Models;
using Xamarin.Forms;

namespace Velnobex
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        private System.Collections.Generic.List<SucursalCategoria> categorias = new System.Collections.Generic.List<SucursalCategoria>();

        public MainPage()
        {
            // Loads the XAML markup into this partial class; named elements from that markup are
            // only usable after this call.
            this.InitializeComponent();
        }

        async void Splash()
        {

        }

        void  segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {

        }

        void segment_SelectedItemChanged_1(object sender, SelectedItemChangedEventArgs e)
        {
          
        }
    }
}
