/*
 * Shows a Xamarin.Forms chat list bound to a ChatListVM built from the given orders, opens a
 * ChatPage for a selected chat, records itself in App.Vista when shown, and removes itself from
 * the navigation stack on tap.
 */
using System;
using System.Collections.Generic;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Models;

namespace Velnobex.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatList : ContentPage
    {
        List<PedidoResumenCliente> pedidos;
        public ChatList(List<PedidoResumenCliente> pedidos)
        {
            this.pedidos = pedidos;
            InitializeComponent();
            BindingContext = new ChatListVM(pedidos);
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Only ViewCellChat items navigate; clearing the selection afterwards lets the same
            // row fire ItemSelected again.
            if(e.SelectedItem is ViewCellChat chat)
            {
                await Navigation.PushAsync(new ChatPage(chat, false));
                ((ListView)sender).SelectedItem = null;
            }
        }
        protected override void OnAppearing()
        {
            // App.Vista is set before the base call each time the page appears.
            App.Vista = "ChatList";
            base.OnAppearing();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.RemovePage(this);
            
        }
    }
}
