/*
 * Shows a new order for confirmation. The constructor builds a DetailsPedidoViewModel from the
 * orders and the branch, binds it, and copies its tipoPago into typePay. Listeners subscribe
 * through the Confirm event and are stored in `actions`. The first press of either button sets
 * ResultSended, so later presses do nothing. That first press reports Evento.No or Evento.Si to
 * every listener.
 */
using Plugin.FacebookClient;
using System;
using System.Collections.Generic;
using Velnobex.Models;
using Velnobex.ViewModels;
using Rg.Plugins.Popup.Services;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using Xamarin.Forms.Xaml;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.Views.Popups
{
    public partial class PopUpDetailsPedido : Rg.Plugins.Popup.Pages.PopupPage
    {
		
		private SucursalInfo sucursal;
        private DetailsPedidoViewModel vm;
		
		private bool ResultSended;
        public int typePay;

        List<Action<Evento>> actions;

		public PopUpDetailsPedido (List<PedidoNuevo> pedidoNuevos,SucursalInfo sucursal)
        {
            // The list must exist before any subscription through Confirm, because add and remove
            // use it directly.
            actions = new List<Action<Evento>>();
            this.sucursal = sucursal;
            InitializeComponent ();
			BindingContext = vm = new DetailsPedidoViewModel(pedidoNuevos, sucursal);

            typePay = vm.tipoPago;

        }

        /// <summary>
        /// Adding the same handler twice stores it twice, so it is invoked twice. Remove drops only
        /// the first matching entry.
        /// </summary>
        public event Action<Evento> Confirm
        {
            add
            {
                actions.Add(value);
            }
            remove
            {
                actions.Remove(value);
            }
        }

        async void No_Clicked(object sender, EventArgs e)
        {
            if(!ResultSended)
            {
                ResultSended = true;
                // On No, listeners run before the popup is removed. Null entries are skipped.
                actions.ForEach(x => x?.Invoke(Evento.No));
                await PopupNavigation.Instance.RemovePageAsync(this,true);
            }
        }

        async void Si_Clicked(object sender, EventArgs e)
        {
            if(!ResultSended)
            {
                ResultSended = true;
                // On Si, the removal is awaited first, so listeners run after the popup has
                // closed.
                await PopupNavigation.Instance.RemovePageAsync(this, true);
                actions.ForEach(x => x?.Invoke(Evento.Si));
            }
        }
    }
}
