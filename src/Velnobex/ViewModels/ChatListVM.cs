using System;
using System.Collections.Generic;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    // La lista de chats de unos pedidos: la misma celda que ChatListV2, con los chats de cada pedido
    public class ChatListVM : ChatListV2ViewModel
    {
        public ChatListVM(List<PedidoResumenCliente> pedidos)
        {
            LoadChats(pedidos);
        }

        // Descarga los chats de cada pedido
        async void LoadChats(List<PedidoResumenCliente> pedidos)
        {
            try
            {
                var list = new List<ViewCellChat>();
                foreach (var pedido in pedidos)
                {
                    var result = await InformacionController.GetChatsPedido(pedido.ID, pedido.id_sucursal);
                    if (result.IsSuccess())
                        list.AddRange(result.Result.FindAll(chat => chat.id_pedido == pedido.ID).ConvertAll(ToViewCellChat));
                }
                Chats = list;
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ChatListVM.cs", nameof(LoadChats)));
            }
        }
    }
}
