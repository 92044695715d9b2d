/*
 * Shows a tooltip popup (an Rg.Plugins.Popup page) whose bubble is shifted to a screen point
 * chosen by the caller, with one arrow made visible so the bubble points toward that point. The
 * constructor reads a string key naming the element being explained. Each key maps to fixed
 * offsets added to X and Y, plus the arrow to show. Tapping the popup closes it.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToolTip : PopupPage
    {
        /// <summary>
        /// X and Y are the reference point in the same units as TranslationX/Y. tipoElemento picks
        /// the offsets and arrow, and text becomes the label text.
        /// </summary>
        public PopUpToolTip(double X, double Y, string text, string tipoElemento)
        {
            InitializeComponent();

            // Keys match by exact, case-sensitive comparison. An unknown key hits default: the
            // bubble stays where the XAML puts it, no arrow is made visible, and text is ignored.
            switch (tipoElemento)
            {
                case "PedidosHome":
                    // Example: X=300, Y=100 gives a bubble at (150, 125) with the top-right arrow,
                    // so it sits below and to the left of the point.
                    tooltip.TranslationX = X - 150;
                    tooltip.TranslationY = Y + 25;
                    lblText.Text = text;
                    flechaArribaDerecha.IsVisible = true;
                    break;
                case "CategoriasHome":
                    tooltip.TranslationX = X + 80;
                    tooltip.TranslationY = Y + 83;
                    lblText.Text = text;
                    flechaAbajoIzquierda.IsVisible = true;
                    break;
                case "NegociosHome":
                    tooltip.TranslationX = X + 75;
                    tooltip.TranslationY = Y + 60;
                    flechaAbajoIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "CarritoHome":
                    tooltip.TranslationX = X;
                    // The negative Y offset places the bubble above the point, unlike most other
                    // cases, which place it below.
                    tooltip.TranslationY = Y - 135;
                    flechaAbajoIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "UbicacionHome":
                    tooltip.TranslationX = X - 14;
                    tooltip.TranslationY = Y + 75;
                    flechaArribaIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "ProductosNegocio":
                    tooltip.TranslationX = X;
                    tooltip.TranslationY = Y + 30;
                    flechaAbajoIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "productoCarrito":
                    tooltip.TranslationX = X;
                    tooltip.TranslationY = Y + 40;
                    flechaAbajoIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "MetodoEntregaCarrito":
                    tooltip.TranslationX = X;
                    tooltip.TranslationY = Y + 20;
                    flechaAbajoIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "DireccionEntregaCarrito":
                    tooltip.TranslationX = X + 100;
                    tooltip.TranslationY = Y;
                    flechaArribaIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "MetodoPagoCarrito":
                    tooltip.TranslationX = X;
                    tooltip.TranslationY = Y;
                    flechaAbajoIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                case "PedirCarrito":
                    tooltip.TranslationX = X;
                    tooltip.TranslationY = Y - 40;
                    flechaAbajoIzquierda.IsVisible = true;
                    lblText.Text = text;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes this page from the popup stack. The returned task is not awaited, so the handler
        /// returns before the popup finishes closing.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
