/*
 * Loads the customer's orders for one tab, decorates each for display and exposes them along with
 * flags for the empty and non-empty states. The constructor sets the three tab labels and
 * remembers whether the screen was opened after a new order. GetPedidos fetches the orders for the
 * chosen option, sets photo, button text and past state, sorts them by ID descending and assigns
 * Pedidos. When the flag is on, ViewDetailNewPedido then opens the timeline popup for the first
 * order and raises HandlerOrder. The flag is cleared after that first time, so later loads do not
 * reopen the popup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views.Popups;

namespace Velnobex.ViewModels
{
    public class MyOrdersVM : INotifyPropertyChanged
    {        
        private List<TabOption> tabOptions;

        public List<TabOption> TabOptions
        {
            get => tabOptions;
            set
            {
                if (Equals(TabOptions, value))
                    return;

                tabOptions = value;
                OnPropertyChange(nameof(TabOptions));
            }
        }

        private List<PedidoResumenCliente> listaPedidos = new List<PedidoResumenCliente>();

        /// <summary>
        /// Stores the list and raises events under both names; Equals compares references, so only
        /// a different list instance counts as a change.
        /// </summary>
        private List<PedidoResumenCliente> pedidos
        {
            get => listaPedidos;

            set
            {
                if (Equals(pedidos, value))
                    return;

                listaPedidos = value;
                OnPropertyChange(nameof(Pedidos));
                OnPropertyChange(property: nameof(pedidos));
            }
        }

        /// <summary>
        /// Stays true only until ViewDetailNewPedido has run once after a successful load.
        /// </summary>
        private bool isNewPedido { get; set; }

        public List<PedidoResumenCliente> Pedidos
        {
            get => pedidos;
            set
            {
                if (!Equals(pedidos, value))
                {
                    pedidos = value;
                    OnPropertyChange(nameof(Pedidos));
                }

                // Raised even when the value is unchanged, so assigning the same list again still
                // makes bindings re-read it.
                OnPropertyChange(nameof(Pedidos));
            }
        }

        private bool infoAvailable;

        /// <summary>
        /// GetPedidos sets this and InfoNotAvailable together so that exactly one is true after a
        /// successful load; both start false.
        /// </summary>
        public bool InfoAvailable
        {
            get => infoAvailable;
            set
            {
                if (infoAvailable == value)
                    return;

                infoAvailable = value;
                OnPropertyChange(property: nameof(InfoAvailable));
            }
        }

        private bool infoNotAvailable;

        public bool InfoNotAvailable
        {
            get => infoNotAvailable;
            set
            {
                if (infoNotAvailable == value)
                    return;

                infoNotAvailable = value;
                OnPropertyChange(property: nameof(InfoNotAvailable));
            }
        }

        /// <summary>
        /// IsNewPedido makes the first successful load open the timeline of the newest order.
        /// </summary>
        public MyOrdersVM(bool IsNewPedido = false)
        {
            this.isNewPedido = IsNewPedido;

            TabOptions = new List<TabOption>()
            {
                new TabOption(){ Name = "En curso"},
                new TabOption(){ Name = "Pasados" },
                new TabOption(){ Name = "Cancelados" }
            };
        }

        public async void GetPedidos(int opc)
        {
            var loader = Methods.Loader();
            // The loader is pushed before the try block and removed after it, whether the request
            // succeeds, fails or throws.
            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                // Fetches the orders for option opc, using the fixed paging arguments 1 and 100.
                var result = await InformacionController.GetPedidosCliente(opc, 1, 100);
                if (result.IsSuccess())
                {
                    if (result.Result.Count > 0)
                    {
                        this.InfoAvailable = true;
                        this.InfoNotAvailable = false;
                        foreach (var item in result.Result)
                        {
                            // Orders without a photo fall back to the "ic_prodef" image; the
                            // others get the API base prepended.
                            item.foto = string.IsNullOrEmpty(item.foto) ? 
                                "ic_prodef" : 
                                APIService.URL + "/" + item.foto;

                            // For option 2 the button reads "Reordenar" and the order counts as
                            // past. IsPast turns back off when any of the three ratings is
                            // non-zero; for example, product 0, courier 4 and service 0 gives
                            // false. With no rating object at all it stays true.
                            if (opc == 2)
                            {
                                item.Text = "Reordenar";
                                item.IsPast = true;

                                if (item.EntregaCalificaciones != null)
                                    if (!(item.EntregaCalificaciones.productoCalificacion == 0 &&
                                        item.EntregaCalificaciones.repartidorCalificacion == 0 &&
                                        item.EntregaCalificaciones.servicioCalificacion == 0))
                                        item.IsPast = false;
                            }

                            // Option 3 only changes the button text; for other options Text is
                            // left as the server sent it.
                            if (opc == 3)                            
                                item.Text = "Detalle";
                        }

                        // Setting null first makes bound views drop the old list before the sorted
                        // one arrives.
                        this.Pedidos = null;

                        // The highest ID comes first, so Pedidos[0], the order ViewDetailNewPedido
                        // opens, is the one with the largest ID.
                        result.Result = result.Result.OrderByDescending(x => x.ID).ToList();
                        this.Pedidos = result.Result;
                    }
                    else
                    {
                        // With no orders the list is cleared and only the empty-state flag is on.
                        this.Pedidos = null;
                        this.InfoNotAvailable = true;
                        this.InfoAvailable = false;
                    }

                    // Runs on every successful load, with or without orders; a failed result skips
                    // it and leaves the flags unchanged.
                    ViewDetailNewPedido(isNewPedido);                    
                }
            }
            catch (Exception) { }

            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Does nothing unless the new-order flag is set. With an empty list no popup opens, but
        /// the flag is still cleared and HandlerOrder is still raised.
        /// </summary>
        private async void ViewDetailNewPedido(bool IsNewPedido)
        {
            if (IsNewPedido == false)
                return;

            PedidoResumenCliente pedidoCurso = null;
            try
            {
                if (this.Pedidos != null && this.Pedidos.Count > 0)
                    pedidoCurso = this.Pedidos[0];

                if(pedidoCurso != null)
                {
                    var popup = new TimelinePage(pedidoCurso);
                    // The popup scales in and out from the bottom, taking 400 ms each way.
                    popup.Animation = new ScaleAnimation
                    {
                        PositionIn = MoveAnimationOptions.Bottom,
                        PositionOut = MoveAnimationOptions.Bottom,
                        ScaleIn = 1.2,
                        ScaleOut = 1.2,
                        DurationIn = 400,
                        DurationOut = 400,
                        EasingIn = Easing.SpringIn,
                        EasingOut = Easing.SpringOut,
                        HasBackgroundAnimation = false
                    };
                    await PopupNavigation.Instance.PushAsync(popup);
                }

                IsNewPedido = false;
                // Clearing the field keeps later reloads, such as tab switches, from opening the
                // timeline again.
                isNewPedido = false;

                // Not raised when the flag was off, or when an exception occurs before this point.
                HandlerOrder?.Invoke();
            }
            catch (Exception) { }
        }
       
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChange([CallerMemberName] string property = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));


        /// <summary>
        /// Signature for HandlerOrder; it takes no arguments.
        /// </summary>
        public delegate void HandlerNewOrder();
        public event HandlerNewOrder HandlerOrder;
    }
}
