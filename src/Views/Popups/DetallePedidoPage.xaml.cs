/*
 * Shows an order's details in a popup. The constructor sorts the order's payment transactions by
 * ID, then makes a DetailPedidoVM the binding context and fills its product list from the order
 * summary and info. The seeDetails command expands or collapses a product and scrolls the list to
 * it. Swiping down closes the popup, and swiping right closes it only on iOS.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Windows.Input;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetallePedidoPage : PopupPage
    {
        ICommand seeDetailsCommand;
        public ICommand seeDetails
        {
            get => seeDetailsCommand;
            set
            {
                // Assigning the same command again raises no change notification.
                if (Equals(seeDetailsCommand, value))
                    return;
                seeDetailsCommand = value;
                OnPropertyChanged();
            }
        }
        PedidoResumenCliente pedidoResumenCliente;
        PedidoInfo infopedido;
        Producto producto;

        public DetallePedidoPage(PedidoResumenCliente pedidoResumenCliente, PedidoInfo infopedido)
        {
            this.pedidoResumenCliente = pedidoResumenCliente;
            // Sorting is skipped when the payment or its transaction list is null.
            if (infopedido.PedidoPago?.PedidoTransacciones != null)
            {
                infopedido.PedidoPago.PedidoTransacciones = infopedido.PedidoPago.PedidoTransacciones.OrderBy(x => x.ID).ToList();
            }
            this.infopedido = infopedido;
            var vm = new ViewModels.DetailPedidoVM();
            // The view model is bound and filled before InitializeComponent, so the XAML bindings
            // see the products when the page loads.
            BindingContext = vm;
            vm.Productos = vm.SetInfo(pedidoResumenCliente, infopedido);
            InitializeComponent();
            // The command is set after InitializeComponent, and its setter raises PropertyChanged
            // so that bindings pick it up.
            seeDetails = new Command(ExpanderTap);
        }


        void ExpanderTap(object obj)
        {
            // The tapped product is kept in a field, its isExpand flag is flipped, and the list
            // scrolls it to the top.
            producto = obj as Producto;
            producto.isExpand = !producto.isExpand;
            collectionProducts.ScrollTo(producto, position: ScrollToPosition.Start, animate: true);
        }
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Down)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
        private void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {

                // Other platforms ignore a right swipe.
                if (Device.RuntimePlatform == "iOS")
                {
                    PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
        }
        public void Expander_Tapped(object sender, EventArgs e)
        {

        }
    }
}
