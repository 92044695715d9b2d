/*
 * Backs a page with two exits that both go to the home screen; the status exit then also opens the
 * favors list as a popup. One OpenPage flag, never reset here, makes only the first tap on either
 * control act.
 */
using System;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptedPageFavor : ContentPage
    {
        bool OpenPage;

        public AcceptedPageFavor()
        {
            InitializeComponent();
        }

        // Regresa al inicio y abre la lista de favores para seguir el estatus
        async void Status_Clicked(object sender, EventArgs e)
        {
            if (OpenPage) return;
            OpenPage = true;
            Methods.GotoHome();
            await PopupNavigation.Instance.PushAsync(new MyFavors(), true);
        }

        void Home_Tapped(object sender, EventArgs e)
        {
            if (OpenPage) return;
            OpenPage = true;
            Methods.GotoHome();
        }
    }
}
