/*
 * Loads an order's status history when constructed and exposes only the last entry of the returned
 * list as VPedidoEstatus. A loader popup covers the request. On failure an error dialog is pushed
 * over it, and the loader is then removed in both cases.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class TimelineVM : INotifyPropertyChanged
    {
        private Command getStatus;
        private VPedidoEstatus vPedidoEstatus;

        public Command GetStatusCommand
        {
            get => getStatus;
            set
            {
                if (Equals(getStatus, value)) return;
                getStatus = value;
            }
        }
        
        public VPedidoEstatus VPedidoEstatus
        {
            get => vPedidoEstatus;
            set
            {
                if (Equals(vPedidoEstatus, value)) return;
                vPedidoEstatus = value;
                OnPropertyChange();
            }
        }
        
        /// <summary>
        /// The load is not awaited, so VPedidoEstatus starts null and arrives later through
        /// PropertyChanged.
        /// </summary>
        public TimelineVM(int id_pedido)
        {
            GetStatusPedidos(id_pedido);
        }
        
        private async void GetStatusPedidos(int id_pedido)
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);
            var result = await InformacionController.GetStatusPedido(id_pedido);
            if (result.IsSuccess())
            {
                var lstStatus = result.Result.Result;
                // An empty history leaves VPedidoEstatus unchanged.
                if (lstStatus.Count > 0)
                {
                    VPedidoEstatus = lstStatus.Last();
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al cargar timeline, inténtelo más tarde", Views.Popups.Type.Error, false));
            }
            
            // Removes this specific loader page, so an error dialog pushed above it stays open.
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
