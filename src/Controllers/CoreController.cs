/*
 * Maps client actions of the app (cart, addresses, favorites, orders, ratings, chat,
 * notifications, services, taxi) to HTTP calls on the server through APIService. Every method
 * builds a URL from APIService.URL plus a fixed route and any ids, awaits one Post, Put or Delete,
 * and returns what APIService gives back without looking at it. Nothing here checks inputs,
 * catches exceptions or retries. Callers must inspect the returned Transaction and handle failures
 * themselves. The only shared values read are APIService.URL and, in RegisterAdress,
 * AppEnvironment.IdSocio.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Models.Calificaciones;
using Velnobex.Models.Carrito;
using static Velnobex.Models.ModelDeviceInfo;
using static Velnobex.Models.PosicionesTaxi;
using Velnobex.OpenPay.Clases;
using Velnobex.Services;

namespace Velnobex.Controller
{
    /// <summary>
    /// Holds only static methods and no fields. Each call is independent and keeps nothing between
    /// calls.
    /// </summary>
    public class CoreController
    {
        #region Carrito
        /// <summary>
        /// Posts the whole list of carts as the body. The type argument Transaction&lt;bool&gt; is
        /// the server payload, and APIService returns it inside another Transaction, which gives
        /// the nested return type used across this class.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendCarrito(List<Carrito> carritos)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Carrito", carritos);
            return response;
        }

        /// <summary>
        /// Removes one cart line by its detail id: 42 gives .../Cliente/DetalleCarrito/42. The id
        /// is not checked, so 0 or a negative value reaches the server as written.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> DeleteProductoCarrito(long id_detalle)
        {
            var response = await APIService.Delete<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/DetalleCarrito/{id_detalle}");
            return response;
        }

        /// <summary>
        /// The route segment here is the single word ClienteCarrito, while the line route above is
        /// Cliente/DetalleCarrito, so the two paths are not interchangeable.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> DeleteCarrito(long id_carrito)
        {
            var response = await APIService.Delete<Transaction<bool>>($"{APIService.URL}/api/Core/ClienteCarrito/{id_carrito}");
            return response;
        }

        /// <summary>
        /// Sends both values in the path and no body: (42, 3) gives
        /// .../UpdateCantidadProductoCarrito/42/3. The quantity is not range-checked, so 0 or a
        /// negative value is forwarded.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> UpdateCantidadProducto(long id_detalle, int cantidad)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/UpdateCantidadProductoCarrito/{id_detalle}/{cantidad}", null);
            return response;
        }

        /// <summary>
        /// Same shape as UpdateCantidadProducto but on the combo route. The id and quantity go into
        /// the path the same way.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> UpdateCantidadCombo(long id_detalle, int cantidad)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/UpdateCantidadComboCarrito/{id_detalle}/{cantidad}", null);
            return response;
        }

        /// <summary>
        /// Internal, and on the /api/Carrito prefix instead of /api/Core. The detail travels in a
        /// PUT body, and the payload is a list of CarritoLogs.
        /// </summary>
        internal static async Task<Transaction<Transaction<List<CarritoLogs>>>> AddItemToBasket(CarritoDetalle detalle)
        {
            var response = await APIService.Put<Transaction<List<CarritoLogs>>>($"{APIService.URL}/api/Carrito/carrito/agregarItem", detalle);
            return response;
        }

        /// <summary>
        /// The type argument is the bare list, not a Transaction, so the result has only one
        /// Transaction layer around List&lt;CostoEnvioSucursal&gt;, unlike most methods here.
        /// </summary>
        public static async Task<Transaction<List<CostoEnvioSucursal>>> GetCostosEnvio(DatosEnvio datosEnvio)
        {
            var response = await APIService.Post<List<CostoEnvioSucursal>>($"{APIService.URL}/api/Core/Cliente/Carrito/CostosEnvio", datosEnvio);
            return response;
        }
        #endregion

        #region Status Sucursales
        /// <summary>
        /// Posts the branch Guids as the body and gets back their current schedule records. An
        /// empty list is sent as is.
        /// </summary>
        public static async Task<Transaction<Transaction<List<SucursalHorarioActual>>>> GetStatusUpdated(List<Guid> ids_Sucursales)
        {
            var response = await APIService.Post<Transaction<List<SucursalHorarioActual>>>($"{APIService.URL}/api/Core/Cliente/Sucursal/Horario", ids_Sucursales);
            return response;
        }
        #endregion


        #region Configuracion

        #region Update Account
        /// <summary>
        /// PUTs the account settings. The payload is a list of strings rather than a bool.
        /// </summary>
        public static async Task<Transaction<Transaction<List<string>>>> UpdateAccount(ConfiguracionCuentaCliente cuentaCliente)
        {
            var response = await APIService.Put<Transaction<List<string>>>($"{APIService.URL}/api/Core/ActualizarCuenta/Cliente", cuentaCliente);
            return response;
        }
        #endregion

        #endregion
        #region Direccion de Envio

        #region Registrar Direccion
        /// <summary>
        /// The socio id is read from AppEnvironment.IdSocio at call time, so it must hold the right
        /// value before this runs. The address itself travels in the body.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> RegisterAdress(DireccionCliente direccionCliente)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/DireccionesEnvio/Cliente/{AppEnvironment.IdSocio}", direccionCliente);
            return response;
        }
        #endregion
        #region Elimina Direccion 

        /// <summary>
        /// Takes an int id, where the cart ids above are long. The id goes into the path of a
        /// DELETE.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> DeleteAdress(int id_direccion)
        {
            var response = await APIService.Delete<Transaction<bool>>($"{APIService.URL}/api/Core/DireccionesEnvio/Cliente/{id_direccion}");
            return response;
        }
        #endregion
        #region Actualizar Direccion
        /// <summary>
        /// Unlike RegisterAdress, no id is put in the route, so the address to update is identified
        /// only by the body.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> UpdateAdress(DireccionCliente direccionCliente)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/DireccionesEnvio/Cliente", direccionCliente);
            return response;
        }
        #endregion
        #endregion


        #region Producto

        #region Agregar a Favorito

        /// <summary>
        /// Posts the favorite in the body. Removal goes through DeleteFavorite or EliminarFavorite,
        /// which use DELETE on the same route family.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> AddToFavorites(ProductoFavorito productoFavorito)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/ProductosFavoritos/Cliente", productoFavorito);
            return response;
        }
        #endregion



        #endregion


        #region Realizar Compra


        /// <summary>
        /// seconds, 15 by default, is forwarded as the third argument of APIService.Post. The
        /// payload is a list in which each PedidoNuevo has its own Transaction, so results can be
        /// read order by order.
        /// </summary>
        public static async Task<Transaction<Transaction<List<Transaction<PedidoNuevo>>>>> AddPedido(List<PedidoNuevo> pedidos, int seconds = 15)
        {
            var response = await APIService.Post<Transaction<List<Transaction<PedidoNuevo>>>>($"{APIService.URL}/api/Core/Pedidos/Cliente", pedidos, seconds);
            return response;
        }


        /// <summary>
        /// tip becomes the last path segment. With the default null, interpolation yields an empty
        /// string and the URL ends in .../Cliente/V4/, while "10" gives .../Cliente/V4/10. The
        /// route is V4 even though the method name says V3.
        /// </summary>
        public static async Task<Transaction<Transaction<List<Transaction<PedidoNuevo>>>>> AddPedidoV3(List<PedidoNuevo> pedidos, int seconds = 15,string tip = null)
        {
            var response = await APIService.Post<Transaction<List<Transaction<PedidoNuevo>>>>($"{APIService.URL}/api/Core/Pedidos/Cliente/V4/{tip}", pedidos, seconds);
            return response;
        }


        /// <summary>
        /// Same body, seconds argument and result shape as AddPedidoV3, but on the fixed
        /// V4/ForMercadoPago route with no tip segment.
        /// </summary>
        public static async Task<Transaction<Transaction<List<Transaction<PedidoNuevo>>>>> AddPedidoMercadoPago(List<PedidoNuevo> pedidos, int seconds = 15)
        {
            var response = await APIService.Post<Transaction<List<Transaction<PedidoNuevo>>>>($"{APIService.URL}/api/Core/Pedidos/Cliente/V4/ForMercadoPago", pedidos, seconds);
            return response;
        }
        #endregion

        #region Calificacion de pedido

        /// <summary>
        /// Sent with PUT, while the other rating methods below use POST.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> QualifyProducto(CalificacionEntregaProducto calificacionEntregaProducto)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/CalificacionEntrega/Cliente", calificacionEntregaProducto);
            return response;
        }

        #endregion

        #region Eliminar favorito

        /// <summary>
        /// Deletes by product id alone. EliminarFavorite also puts a client id in the route.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> DeleteFavorite(int id_producto)
        {
            var response = await APIService.Delete<Transaction<bool>>($"{APIService.URL}/api/Core/ProductosFavoritos/Cliente/{id_producto}");
            return response;
        }

        #endregion

        #region Chat
        /// <summary>
        /// Posts a new chat message. SendMsjServicio uses a different route and body type.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendMessage(ChatMensajeNuevo mensajeNuevo)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Chat/Cliente/EnviarMensaje", mensajeNuevo);
            return response;
        }
        #endregion

        #region Actualizar Foto Cliente
        /// <summary>
        /// foto is concatenated without escaping, so the caller must pass text that is already
        /// valid as a single path segment. The body is null.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> UpdatePhoto(string foto)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/ActualizarFoto/Cliente/" + foto, null);
            return response;
        }
        #endregion

        #region Envio de logs
        /// <summary>
        /// Posts one Log record. The result is returned unchecked, so a failed send goes unnoticed
        /// unless the caller inspects it.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendLogError(Log log)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/App/Logs", log);
            return response;
        }

        /// <summary>
        /// Posts analytics events on the same App route family as SendLogError.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendAttempEvento(AnalyticsItems analyticsItems)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/App/Analytics/Eventos", analyticsItems);
            return response;
        }
        #endregion

        #region Agregar tarjeta por Token
        /// <summary>
        /// The type argument is ApiResponseCard, not a Transaction, so there is one Transaction
        /// layer. idClienteOP is concatenated without escaping, and null leaves an empty segment:
        /// .../Tarjetas//AgregarTarjetaFromToken.
        /// </summary>
        public static async Task<Transaction<ApiResponseCard>> AddCardFromToken(string idClienteOP, Token token)
        {
            var response = await APIService.Put<ApiResponseCard>($"{APIService.URL}/api/Core/PagoOP/Tarjetas/" + idClienteOP + "/AgregarTarjetaFromToken", token);
            return response;
        }
        #endregion

        #region Eliminar producto (favorito)
        /// <summary>
        /// Parameters come as (id_producto, id_cliente), but the route puts the client first: (5,
        /// 9) calls .../Cliente/9/5.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> EliminarFavorite(int id_producto, int id_cliente)
        {
            var response = await APIService.Delete<Transaction<bool>>($"{APIService.URL}/api/Core/ProductosFavoritos/Cliente/{id_cliente}/{id_producto}");
            return response;
        }
        #endregion
        #region Cuerpo mensaje consulta
        /// <summary>
        /// Both menu methods PUT their body to the ConsultaMenu route and differ only in the last
        /// segment and body type.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendInfoMenuExterno(MenuExterno menuExterno)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/ConsultaMenu/MenuExterno", menuExterno);
            return response;
        }

        public static async Task<Transaction<Transaction<bool>>> SendInfoMenuInterno(MenuInterno menuInterno)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/ConsultaMenu/MenuInterno", menuInterno);
            return response;
        }

        #endregion
        #region Reclamar premio

        /// <summary>
        /// The prize id is in the path and the POST body is null. No client id is in the URL.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> ReclamarPremio(int idPremio)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/VelnobexPuntos/ReclamarPremio/{idPremio}",null);
            return response;
        }
        #endregion

        #region Actualizar Notificacion
        /// <summary>
        /// Marks a notification as received. UpdateNotificacionVista below uses the sibling Vista
        /// route.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> UpdateNotificacionRecibida(int idNotificacion)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Notificacion/Recibida/{idNotificacion}",null);
            return response;
        }
        public static async Task<Transaction<Transaction<bool>>> UpdateNotificacionVista(int idNotificacion)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Notificacion/Vista/{idNotificacion}", null);
            return response;
        }
        #endregion
        #region Actualizar Notificacion Programada
        /// <summary>
        /// Same pair of calls as above, but on the NotificacionProgramada route.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> UpdateNotificacionRecibidaProgramada(int idNotificacion)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/NotificacionProgramada/Recibida/{idNotificacion}", null);
            return response;
        }
        public static async Task<Transaction<Transaction<bool>>> UpdateNotificacionVistaProgramada(int idNotificacion)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/NotificacionProgramada/Vista/{idNotificacion}", null);
            return response;
        }
        #endregion


        #region Manda solicitud de servicio Favor

        /// <summary>
        /// Posts the registration body. The bool payload carries no id for the new request.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendFavor(FavorClienteRegistro favorClienteRegistro)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Favor", favorClienteRegistro);
            return response;
        }

        #endregion
        #region Manda solicitud de servicio Envio

        public static async Task<Transaction<Transaction<bool>>> SendEnvio(EnvioClienteRegistro envioClienteRegistro)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Envio", envioClienteRegistro);
            return response;
        }
        #endregion
        #region Crear solicitud Taxi

        /// <summary>
        /// Unlike the other service requests, the payload is a long. SendTaxiProgrammed below
        /// returns only a bool.
        /// </summary>
        public static async Task<Transaction<Transaction<long>>> SendTaxi(TaxiServicioClienteRegistro taxiServicioClienteRegistro)
        {
            var response = await APIService.Post<Transaction<long>>($"{APIService.URL}/api/Core/Cliente/TaxiServicio", taxiServicioClienteRegistro);
            return response;
        }

        public static async Task<Transaction<Transaction<bool>>> SendTaxiProgrammed(TaxiServicioClienteRegistroProgram taxiServicioClienteRegistro)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/TaxiServicioProgramado", taxiServicioClienteRegistro);
            return response;
        }

        #endregion

        #region Cancelar Taxi

        /// <summary>
        /// motivoCancelacion is escaped with Uri.EscapeDataString, and null becomes empty: (7, "a
        /// b/c") calls .../Cancelar/7/a%20b%2Fc, and (7, null) ends in .../Cancelar/7/.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> CancelTaxi(int idServicio, string motivoCancelacion)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/TaxiServicio/Cancelar/{idServicio}/{Uri.EscapeDataString(motivoCancelacion ?? string.Empty)}", null);
            return response;
        }

        #endregion

        #region Calificar Envio

        /// <summary>
        /// SendCalificacionFavor below posts the same body type to the Favor route, so the method
        /// chosen decides which service is rated.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendCalificacionEnvio(CalificacionesRegistro calificacionesRegistro)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Envio/Calificar", calificacionesRegistro);
            return response;
        }

        #endregion


        #region Calificar Favor

        public static async Task<Transaction<Transaction<bool>>> SendCalificacionFavor(CalificacionesRegistro calificacionesRegistro)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Favor/Calificar", calificacionesRegistro);
            return response;
        }

        #endregion

        #region Re Pedir Taxi

        /// <summary>
        /// type and pagaCon go into the path. pagaCon is not escaped, and null leaves an empty last
        /// segment: (3, 1, null) gives .../Reordenar/3/1/.
        /// </summary>
        public static async Task<Transaction<Transaction<long>>> ReOrderTaxi(int idServicio, int type, string pagaCon)
        {
            var response = await APIService.Put<Transaction<long>>($"{APIService.URL}/api/Core/Cliente/TaxiServicio/Reordenar/{idServicio}/{type}/{pagaCon}", null);
            return response;
        }

        #endregion

        #region Cancelar Re Pedir Taxi

        /// <summary>
        /// Returns a long payload like ReOrderTaxi, with only the service id in the path.
        /// </summary>
        public static async Task<Transaction<Transaction<long>>> CancelReOrderTaxi(int idServicio)
        {
            var response = await APIService.Put<Transaction<long>>($"{APIService.URL}/api/Core/Cliente/TaxiServicio/CancelarReordenar/{idServicio}", null);
            return response;
        }

        #endregion


        #region Enviar Posicion

        /// <summary>
        /// Posts one position per call, so each update is a separate request.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendCoordinates(PosicionSend posicion)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/TaxiServicio/Posicion", posicion);
            return response;
        }
        #endregion

        #region Calificar Taxi

        /// <summary>
        /// Taxi ratings use their own body type on the TaxiServicio route rather than
        /// CalificacionesRegistro.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendRateTaxi(CalificacionTaxiRegistro calificacionTaxi)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/TaxiServicio/Calificar", calificacionTaxi);
            return response;
        }
        #endregion

        #region Marcar como visto mensaje
        /// <summary>
        /// Sends all message ids in one PUT body. An empty list is still sent.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SetVistoMsjs(List<int> msjs)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Chat/Cliente/MensajeVisto", msjs);
            return response;
        }
        #endregion


        #region Manda solicitud de servicio mensajeria

        /// <summary>
        /// Uses the Chats/NuevoMensaje route with ChatMensajeRegistro, separate from SendMessage.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SendMsjServicio(ChatMensajeRegistro chatMensajeRegistro)
        {
            var response = await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Chats/NuevoMensaje", chatMensajeRegistro);
            return response;
        }

        #endregion


        #region Continuar Taxi Less

        /// <summary>
        /// Only the service id travels, in the path. The PUT body is null.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> ContinuarTaxiLessQR(int idServicio)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/TaxiServicioContinuarLessQR/{idServicio}", null);
            return response;
        }

        #endregion

        #region Agregar o quitar complementos de productos favoritos

        /// <summary>
        /// The product id is in the path and the complement ids are in the body. The list is sent
        /// as given, including when it is empty.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> SaveComplementsFavorites(int idProducto, List<long> ids)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/ProductosFavoritos/Complementos/{idProducto}", ids);
            return response;
        }
        #endregion

        #region Actualizar estatus de notificacion recibida
        /// <summary>
        /// Unlike UpdateNotificacionRecibida, both ids go into the path: (12, 4) gives
        /// .../ActualizarEntrega/12/4.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> NotificationPushReceived(int idNotificacion, int idCliente)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Notificacion/ActualizarEntrega/{idNotificacion}/{idCliente}", null);
            return response;
        }
        #endregion

        #region Actualizar estatus de notificacion vista
        /// <summary>
        /// Seen counterpart of NotificationPushReceived, with the same (notification, client) path
        /// order.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> NotificationPushView(int idNotificacion, int idCliente)
        {
            var response = await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Core/Cliente/Notificacion/ActualizarVisto/{idNotificacion}/{idCliente}", null);
            return response;
        }
        #endregion


    }
}
