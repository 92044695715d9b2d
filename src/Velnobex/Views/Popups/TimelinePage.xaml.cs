/*
 * Shows a popup timeline of one order's progress. It fetches the order's status history and, for
 * each entry, colours the matching step's icon and labels and writes the entry's local time beside
 * it. Loading starts in the constructor and runs again whenever a "status" message arrives while
 * the popup is showing, because OnAppearing subscribes and OnDisappearing unsubscribes. Steps are
 * only ever marked and never cleared, so reloading the same history gives the same display. A
 * rejected or delivery-archived status shows a warning instead and closes the popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Velnobex.Clases;
using Velnobex.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Skeleton;
using Newtonsoft.Json;
using Velnobex.Models;

namespace Velnobex.Views.Popups
{
    public partial class TimelinePage : PopupPage
    {
        /// <summary>
        /// Order passed to the constructor; its ID selects the statuses to load, and
        /// entregaDomicilio decides whether the "ready" step is marked.
        /// </summary>
        PedidoResumenCliente pedido;
        /// <summary>
        /// Entry most recently taken from the status list; BindTimeLineIsVisible returns early when
        /// it is null.
        /// </summary>
        VPedidoEstatus VPedidoEstatus;
        /// <summary>
        /// Status id of the last entry handled. Each call sets it before its first await, so after
        /// a load it holds the id of the list's final entry.
        /// </summary>
        int estatusActual;

        /// <summary>
        /// LoadStatus is not awaited, so the constructor returns before any status arrives and the
        /// steps fill in later.
        /// </summary>
        public TimelinePage(PedidoResumenCliente pedido)
        {
            this.pedido = pedido;
            InitializeComponent();
            BindingContext = pedido;
            LoadStatus();
        }

        // Descarga los estatus del pedido y marca cada paso en la línea de tiempo
        async void LoadStatus()
        {
            // The reply wraps a second result, and both the outer call and the inner result must
            // report success before the list is read.
            var result = await Controller.InformacionController.GetStatusPedido(pedido.ID);
            if (result.IsSuccess() && result.Result.IsSuccess())
            {
                // Entries are handled in the order returned. BindTimeLineIsVisible is async void
                // and not awaited, so the loop does not wait for any alert it shows.
                foreach (var estatus in result.Result.Result)
                {
                    // This must be set before the call because the callee checks this field, not
                    // its argument, for null; a null entry in the list is therefore skipped.
                    VPedidoEstatus = estatus;
                    BindTimeLineIsVisible(estatus);
                }
            }
            else
            {
                // Shown for a failed request and for an unsuccessful inner result alike.
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al cargar timeline, inténtelo más tarde", Type.Error, false));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Vista = "Timeline";
            // The message text is ignored; any "status" message triggers a full reload.
            MessagingCenter.Subscribe<string>(this, "status", (status) => LoadStatus());
        }

        protected override void OnDisappearing()
        {
            // Stops reloads while the popup is hidden, matching the subscription made in
            // OnAppearing.
            MessagingCenter.Unsubscribe<string>(this, "status");
            base.OnDisappearing();
        }

        async void Close_Tapped(object sender, EventArgs e)
        {
            // Removes only this popup from the popup stack and leaves any alert already pushed in
            // place.
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Marks the timeline step for one status. Each case has its own try, so if a resource
        /// lookup or conversion throws, the rest of that step stays unchanged and the next entry is
        /// still processed. An id with no case changes nothing.
        /// </summary>
        async void BindTimeLineIsVisible(VPedidoEstatus x)
        {
            if (this.VPedidoEstatus != null)
            {
                estatusActual = x.id_estatus;
            }
            else
            {
                return;
            }

            try
            {
                DateTime _fechahoraRecoleccion;
                switch (x.id_estatus)
                {

                    case (int)PedidoEstatus.Rechazado:
                        // The alert is pushed first and this popup is removed afterwards, so the
                        // warning remains on screen once the timeline closes.
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el negocio ha rechazado tu pedido, puedes ver los detalles en la pestaña Cancelados", Type.Warning, false));
                        await PopupNavigation.Instance.RemovePageAsync(this);
                        break;
                    case (int)PedidoEstatus.ArchivadoDelivery:
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el pedido ha sido archivado por la Delivery", Type.Warning, false));
                        await PopupNavigation.Instance.RemovePageAsync(this);
                        break;
                    case (int)PedidoEstatus.Espera:
                        try
                        {
                            IconEnEspera.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            lblEnEspera.TextColor = Color.Black;
                            lblHourEnEspera.TextColor = Color.Black;
                            // fecha is nullable: a null gives an empty label, otherwise it is
                            // shown as 24-hour local time, e.g. 14:05. The same time also goes on
                            // the second label pair below.
                            lblHourEnEspera.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblHourIrTiendaPedido.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblHourIrTiendaPedido.TextColor = Color.Black;
                            lblIrTiendaPedido.TextColor = Color.Black;

                            this.IconRecibioPedido.IsVisible = true;
                            IconRecibioPedido.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    case (int)PedidoEstatus.Aceptado:
                        try
                        {
                            IconAceptado.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            lblHourAcepatdo.TextColor = Color.Black;
                            lblHourAcepatdo.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblAceptado.TextColor = Color.Black;
                            lblHourIrPedido.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblHourIrPedido.TextColor = Color.Black;
                            lblIrPedido.TextColor = Color.Black;
                            this.IconConfirmado.IsVisible = true;
                            IconConfirmado.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            // horaRecoleccion is treated as a UTC time of day on today's date. For
                            // example, 18:30 becomes today at 18:30 UTC and shows as 12:30 where
                            // local time is UTC-6. If it is null, .Value throws; the step is
                            // already coloured by then, and only the pickup label keeps its
                            // previous text.
                            _fechahoraRecoleccion = DateTime.SpecifyKind(DateTime.Now.Date.Add(x.horaRecoleccion.Value), DateTimeKind.Utc);
                            lblhoraRecoleccion.Text = $" Hora de recolección: {_fechahoraRecoleccion.ToLocalTime().ToString("HH:mm")}";
                        }
                        catch (Exception)
                        {

                        }

                        break;
                    case (int)PedidoEstatus.EnPreparacion:

                        try
                        {
                            IconEnPreparacion.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            lblHourEnPreparacion.TextColor = Color.Black;
                            lblHourEnPreparacion.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblEnpreparación.TextColor = Color.Black;

                            lblHourIrPreparacion.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblHourIrPreparacion.TextColor = Color.Black;
                            lblIrPreparacion.TextColor = Color.Black;
                            IconPreparacion.IsVisible = true;
                            IconPreparacion.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    case (int)PedidoEstatus.PedidoListo:

                        try
                        {
                            // The "ready" step is marked only for orders not delivered to the
                            // customer's address; for home delivery this status changes nothing.
                            if (!this.pedido.entregaDomicilio)
                            {
                                lblHourIrPedidoListo.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";

                                lblHourIrPedidoListo.TextColor = Color.Black;
                                lblIrPedidoListo.TextColor = Color.Black;
                                IconPedidoListo.IsVisible = true;
                                IconPedidoListo.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            }
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    case (int)PedidoEstatus.PedidoRecolectado:
                        try
                        {
                            IconPedidoRecolectado.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            lblHourPedidoRecolectado.TextColor = Color.Black;
                            lblHourPedidoRecolectado.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblPedidoRecolectado.TextColor = Color.Black;
                        }
                        catch (Exception)
                        {

                        }

                        break;
                    case (int)PedidoEstatus.EnDireccionCliente:
                        try
                        {
                            IconEnCaminoAlDestino.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            lblHourEnCaminoAlDestino.TextColor = Color.Black;
                            lblHourEnCaminoAlDestino.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblEnCaminoADestino.TextColor = Color.Black;
                        }
                        catch (Exception)
                        {

                        }

                        break;
                    case (int)PedidoEstatus.LlegadaDestino:
                        try
                        {
                            IconLlegadaADestino.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            lblHourLlegadaAlDestino.TextColor = Color.Black;
                            lblHourLlegadaAlDestino.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblLlegandoAlDestino.TextColor = Color.Black;
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    case (int)PedidoEstatus.Entregado:
                        try
                        {
                            IconEntregado.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                            lblHourEntregado.TextColor = Color.Black;
                            lblHourEntregado.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblEntregado.TextColor = Color.Black;
                            lblHourIrEntregado.Text = x.fecha?.ToLocalTime().ToString("HH:mm") ?? "";
                            lblHourIrEntregado.TextColor = Color.Black;
                            lblIrEntregado.TextColor = Color.Black;
                            // _IconEntregado is a separate control from IconEntregado; it is only
                            // revealed once the order is delivered.
                            _IconEntregado.IsVisible = true;
                            _IconEntregado.TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
                        }
                        catch (Exception)
                        {
                        }

                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
