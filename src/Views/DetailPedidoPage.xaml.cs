/*
 * Shows one order summary in a popup: the constructor stores the order, builds the XAML controls,
 * then fills the labels and image from it. Swiping up or down closes the popup, but only on iOS.
 */
using Rg.Plugins.Popup.Services;
using System;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPedidoPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        PedidoResumenCliente pedido;
        /// <summary>
        /// InitializeComponent must run before SetValuesPedido, because the labels it fills are
        /// created there.
        /// </summary>
        public DetailPedidoPage(PedidoResumenCliente pedido)
        {
            this.pedido = pedido;
            InitializeComponent();
            SetValuesPedido();

        }

        private void SetValuesPedido()
        {
            try
            {
                // A null creation date gives a null string, so the date label is left empty.
                string fecha = pedido.fechaCreacion?.ToString("dd/MM");
                this.lblTitle.Text = $"Pedido {pedido.ID}";
                this.lblNombreSucursal.Text = pedido.sucursal;
                this.lblOrden.Text = $"Pedido {pedido.ID}";
                this.lblFecha.Text = fecha ?? "";
                this.lblDescripcion.Text = pedido.descripcion;
                // The "C" format uses the current culture's currency symbol and decimals.
                this.lblPrecio.Text = pedido.total.ToString("C");
                this.lblComentario.Text = string.IsNullOrEmpty(pedido.comentarioRechazo) ? "Comentario de cancelación" : pedido.comentarioRechazo;
                // With no photo, the image keeps whatever source the XAML gave it.
                if (pedido.foto == null) return;
                // A value containing "http" is used as is; otherwise it is treated as relative, so
                // "img/1.jpg" becomes APIService.URL + "/img/1.jpg".
                this.imgPedido.Source = pedido.foto.Contains("http") ? pedido.foto : APIService.URL + "/" + pedido.foto;
            }
            catch (Exception){}
        }
        async void SwipeGestureRecognizer_Swiped (object sender, SwipedEventArgs e)
        {
            
            switch (e.Direction)
            {
               
                case SwipeDirection.Down:
                    // On other platforms a swipe does nothing.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.Instance.RemovePageAsync(this, true);
                    }
                    break;
                case SwipeDirection.Up:
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.Instance.RemovePageAsync(this, true);
                    }

                    break;
                   
            }
        }
    }
}
