/*
 * Builds the client's chat list for display. GetLoadInfo fetches the chats, maps each through
 * ToViewCellChat into a cell and assigns the new list to Chats. That assignment raises
 * PropertyChanged so bound views refresh. ToViewCellChat is static and protected so derived view
 * models such as ChatListVM reuse the same mapping. A failed load is logged rather than shown and
 * leaves Chats unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;

namespace Velnobex.ViewModels
{
    public class ChatListV2ViewModel : INotifyPropertyChanged
    {
        List<ViewCellChat> chats = new List<ViewCellChat>();
        public List<ViewCellChat> Chats
        {
            get => chats;
            set
            {
                // For lists, Equals compares references, so reassigning the same instance does not
                // notify, while a new list holding the same chats does.
                if (Equals(chats, value))
                    return;
                chats = value;
                OnPropertyChanged();
            }
        }

        // Descarga los chats del cliente
        public async void GetLoadInfo()
        {
            // The method is async void, so callers cannot await it or see its errors; the catch
            // logs every failure instead.
            try
            {
                var result = await InformacionController.GetListChats();
                // Both the transport result and the server's inner result must succeed; otherwise
                // Chats keeps its previous list.
                if (result.IsSuccess() && result.Result.IsSuccess())
                    Chats = result.Result.Result.ConvertAll(ToViewCellChat);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ChatListV2ViewModel.cs", nameof(GetLoadInfo)));
            }
        }

        // Arma la celda del chat: título según el servicio, foto del negocio o repartidor y último mensaje
        protected static ViewCellChat ToViewCellChat(ChatInfo chat)
        {
            // The creation date becomes local time, or now when it is absent. The unread count is
            // kept both as a number and as text, and the indicator shows only when it is above
            // zero.
            var item = new ViewCellChat
            {
                id_chat = chat.ID,
                ultimoMensaje = chat.ultimoMensaje,
                mensajesNuevos = chat.mensajesNuevos,
                fechaCreacion = chat.fechaCreacion?.ToLocalTime() ?? DateTime.Now,
                id_pedido = chat.id_pedido,
                activo = chat.activo,
                id_servicio = chat.id_servicio,
                id_tipo_servicio = chat.id_tipo_servicio,
                integrantes = chat.Integrantes,
                NumMensajes = chat.mensajesNuevos.ToString(),
                VisibleIndicador = chat.mensajesNuevos > 0
            };
            // Each member is classed by its tipoUsuario text, and a later member in the same role
            // overwrites an earlier one; other roles are only given a full photo URL.
            chat.Integrantes?.ForEach(integrante =>
            {
                switch (integrante.tipoUsuario)
                {
                    case "Administrador Negocio":
                    case "Administrador":
                        item.admin = integrante;
                        break;
                    case "Repartidor":
                        item.repartidor = integrante;
                        break;
                }
                // This rewrites foto on the member objects themselves, which item.integrantes also
                // holds; e.g. URL "base" with foto "a.jpg" gives "base/a.jpg".
                integrante.foto = APIService.URL + "/" + integrante.foto;
            });
            // Types 2, 3 and 4 title the chat with the service id, e.g. type 3 with id 15 gives
            // "Favor 15". Any other type uses the business name from the last message, or "Pedido"
            // plus the order id.
            switch (chat.id_tipo_servicio)
            {
                case 2:
                    item.TituloChat = $"Envío {chat.id_servicio}";
                    break;
                case 3:
                    item.TituloChat = $"Favor {chat.id_servicio}";
                    break;
                case 4:
                    item.TituloChat = $"Taxi {chat.id_servicio}";
                    break;
                default:
                    item.TituloChat = chat.ultimoMensaje?.nombreNegocio ?? $"Pedido {chat.id_pedido}";
                    break;
            }
            // The admin's photo is preferred, then the delivery person's; with neither, the chat
            // has no photo.
            item.FotoChat = (item.admin ?? item.repartidor)?.foto;
            // Without a last message, the text, time and photo flag keep their defaults.
            if (chat.ultimoMensaje != null)
            {
                item.IsFoto = chat.ultimoMensaje.files != null && chat.ultimoMensaje.files.Count > 0;
                item.Mensaje = chat.ultimoMensaje.mensaje;
                // Only hour and minute are shown, e.g. 14:05, with no date.
                item.FechaMensaje = chat.ultimoMensaje.fechaCreacion.ToLocalTime().ToString("HH:mm");
            }
            return item;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Chats setter notifies as
        /// "Chats".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
