/*
 * Builds request URLs for the backend's information endpoints and hands each one to APIService.Get
 * or, when there is an object to send, to APIService.Put. Every method is a static wrapper of a
 * single statement. It joins APIService.URL with a route (all but one under /api/Informacion) and
 * fills the path segments from its arguments and, in several cases, from AppEnvironment.IdSocio.
 * The declared return types show that Get<T> and Put<T> yield Transaction<T>, so where T is itself
 * a Transaction the result is nested. Apart from escaping search and coupon text, no method checks
 * its arguments or looks at the response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.Services;
using Velnobex.ViewModels;

namespace Velnobex.Controller
{
    /// <summary>
    /// Every member is static, but the class itself is not declared static, so it can be
    /// instantiated even though no instance member exists.
    /// </summary>
    public class InformacionController
    {
        /// <summary>
        /// Latitude and longitude become the last two path segments. string.Format writes doubles
        /// with the current culture's number format, so the decimal separator in the URL follows
        /// that culture. The result is nested because Transaction&lt;List&lt;ZonaServicio&gt;&gt;
        /// is requested through Get, which adds its own Transaction.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<ZonaServicio>>>> GetServicesAvailable(double lat, double lng)
        {
            return await APIService.Get<Transaction<List<ZonaServicio>>>(string.Format("{0}/api/Informacion/Cliente/ServiciosDisponibles/{1}/{2}", APIService.URL, lat, lng));
        }

        /// <summary>
        /// The route carries no customer or branch id. GetCarritoForUser is the variant that adds
        /// id_sucursal.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Models.Carrito.Carrito>>>> GetCarrito()
        {
            return await APIService.Get<Transaction<List<Models.Carrito.Carrito>>>(APIService.URL + "/api/Informacion/Cliente/Carrito");
        }

        /// <summary>
        /// id_sucursal is written in Guid's default string form, hyphenated hex, as the last
        /// segment of the CarritoSucursal route.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Models.Carrito.Carrito>>>> GetCarritoForUser(Guid id_sucursal)
        {
            return await APIService.Get<Transaction<List<Models.Carrito.Carrito>>>(string.Format("{0}/api/Informacion/Cliente/CarritoSucursal/{1}", APIService.URL, id_sucursal));
        }

        /// <summary>
        /// packageName becomes the final path segment exactly as passed. Concatenating a null
        /// string yields an empty one, so null leaves the URL ending in codigoAplicacion/.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<ApplicationInfo>>>> GetAppInfo(string packageName)
        {
            return await APIService.Get<Transaction<List<ApplicationInfo>>>(APIService.URL + "/api/Informacion/codigoAplicacion/" + packageName);
        }

        internal async static Task<Transaction<Transaction<CarritoGeneral>>> GetDataCarritoGeneral()
        {
            return await APIService.Get<Transaction<CarritoGeneral>>(APIService.URL + "/api/Informacion/Cliente/CarritoGeneral");
        }

        /// <summary>
        /// Differs from GetDataCarritoGeneral only by the trailing /TiempoReal segment. The request
        /// and response types are the same.
        /// </summary>
        internal async static Task<Transaction<Transaction<CarritoGeneral>>> GetDataCarritoBussinessPage()
        {
            return await APIService.Get<Transaction<CarritoGeneral>>(APIService.URL + "/api/Informacion/Cliente/CarritoGeneral/TiempoReal");
        }

        /// <summary>
        /// The segments are lat, lng, then idActividadComercial. For example, 19.5, -99.1 and 3
        /// give .../GiroComercial/19.5/-99.1/3 when the culture uses a dot as the decimal
        /// separator.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Publicidad>>>> GetPublicityByComercialActivity(double lat, double lng, int idActividadComercial)
        {
            return await APIService.Get<Transaction<List<Publicidad>>>(string.Format("{0}/api/Informacion/Cliente/Publicidad/GiroComercial/{1}/{2}/{3}", APIService.URL, lat, lng, idActividadComercial));
        }

        /// <summary>
        /// Although named Get, this passes sucursalesCercanas as the second argument to
        /// APIService.Put on the Home route. The URL itself carries no parameters.
        /// </summary>
        internal async static Task<Transaction<Transaction<ClienteHome>>> GetInfoHome(SucursalesCercanas sucursalesCercanas)
        {
            return await APIService.Put<Transaction<ClienteHome>>(APIService.URL + "/api/Informacion/Cliente/Home", sucursalesCercanas);
        }

        /// <summary>
        /// AppEnvironment.IdSocio is read at call time and formatted into the last segment, so the
        /// banners requested follow whichever socio is current when this runs.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Publicidad>>>> GetPublicityHome()
        {
            return await APIService.Get<Transaction<List<Publicidad>>>(string.Format( "{0}/api/Informacion/Cliente/Home/Banners/Informativos/{1}" , APIService.URL , AppEnvironment.IdSocio));
        }

        /// <summary>
        /// Calls Put&lt;PaginationClass&lt;SearchResponse&gt;&gt; without an inner Transaction, so
        /// the page comes back under a single Transaction. The whole sucursales object goes to Put
        /// as its second argument.
        /// </summary>
        public async static Task<Transaction<PaginationClass<SearchResponse>>> SearchV3(SucursalesSearchV3_5 sucursales)
        {
            return await APIService.Put<PaginationClass<SearchResponse>>(APIService.URL + "/api/Informacion/Cliente/Search/V3_5", sucursales);
        }

        /// <summary>
        /// Same shape as SearchV3 but uses the V4 route and a SucursalesSearchV4 argument.
        /// Switching versions only changes the argument type and the method called.
        /// </summary>
        public async static Task<Transaction<PaginationClass<SearchResponse>>> SearchV4(SucursalesSearchV4 sucursalesSearch)
        {
            return await APIService.Put<PaginationClass<SearchResponse>>(APIService.URL + "/api/Informacion/Cliente/Search/V4", sucursalesSearch);
        }

        /// <summary>
        /// Unlike SearchV3 and SearchV4, the requested type is already wrapped in Transaction, so
        /// the result is nested. sucursalCoincidencias is passed to Put as its second argument.
        /// </summary>
        public async static Task<Transaction<Transaction<List<BusquedaCoincidencias>>>> SearchConicidences(SucursalesCoincidencias sucursalCoincidencias)
        {
            return await APIService.Put<Transaction<List<BusquedaCoincidencias>>>(APIService.URL + "/api/Informacion/Cliente/Search/Coincidencias", sucursalCoincidencias);
        }

        /// <summary>
        /// Fills six segments after Coordenada: activity id, latitude, longitude, page, page size
        /// and giro. When id_giroComercial is null, string.Format writes an empty string. So (2,
        /// 19.5f, -99.1f) with the defaults gives .../Coordenada/2/19.5/-99.1/1/10/ with a trailing
        /// slash.
        /// </summary>
        internal async static Task<Transaction<Transaction<PaginationClass<List<SucursalClienteLogIn>>>>> GetSucursales(int id_actividad_comercial, float latitud, float longitud, int pagina = 1, int totalElementos = 10, int? id_giroComercial = null)
        {
            return await APIService.Get<Transaction<PaginationClass<List<SucursalClienteLogIn>>>>(string.Format("{0}/api/Informacion/Cliente/Sucursales/Coordenada/{1}/{2}/{3}/{4}/{5}/{6}", APIService.URL, id_actividad_comercial, latitud, longitud, pagina, totalElementos, id_giroComercial));
        }

        /// <summary>
        /// opcion, pagina and elementos fill the three segments after Pedidos in that order. The
        /// list is requested bare, so only one Transaction wraps it.
        /// </summary>
        public async static Task<Transaction<List<PedidoResumenCliente>>> GetPedidosCliente(int opcion, int pagina, int elementos)
        {
            return await APIService.Get<List<PedidoResumenCliente>>(string.Format("{0}/api/Informacion/Cliente/Pedidos/{1}/{2}/{3}", APIService.URL, opcion, pagina, elementos));
        }

        public async static Task<Transaction<Transaction<List<VPedidoEstatus>>>> GetStatusPedido(int id_pedido)
        {
            return await APIService.Get<Transaction<List<VPedidoEstatus>>>(string.Format("{0}/api/Informacion/Cliente/Pedidos/PedidoEstatus/{1}", APIService.URL, id_pedido));
        }

        /// <summary>
        /// id_cliente comes from the caller rather than from AppEnvironment.
        /// </summary>
        public async static Task<Transaction<List<DireccionCliente>>> GetAdress(int id_cliente)
        {
            return await APIService.Get<List<DireccionCliente>>(string.Format("{0}/api/Informacion/Cliente/Direcciones/{1}", APIService.URL, id_cliente));
        }

        /// <summary>
        /// Uri.EscapeDataString keeps the search text inside one segment: spaces, slashes and other
        /// reserved characters are percent-encoded, so "pan dulce" becomes "pan%20dulce". A null
        /// search is first replaced by an empty string, which produces an empty segment between lng
        /// and page.
        /// </summary>
        public async static Task<Transaction<PaginationClass<SearchResponse>>> Search(double lat, double lng, string search, int page, int pageSize)
        {
            return await APIService.Get<PaginationClass<SearchResponse>>(string.Format("{0}/api/Informacion/Cliente/Search/{1}/{2}/{3}/{4}/{5}", APIService.URL, lat, lng, Uri.EscapeDataString(search ?? string.Empty), page, pageSize));
        }

        /// <summary>
        /// Overload of Search that appends id_giroComercial as a sixth segment. The search text is
        /// escaped the same way.
        /// </summary>
        public async static Task<Transaction<PaginationClass<SearchResponse>>> Search(double lat, double lng, string search, int page, int pageSize, int id_giroComercial)
        {
            return await APIService.Get<PaginationClass<SearchResponse>>(string.Format("{0}/api/Informacion/Cliente/Search/{1}/{2}/{3}/{4}/{5}/{6}", APIService.URL, lat, lng, Uri.EscapeDataString(search ?? string.Empty), page, pageSize, id_giroComercial));
        }

        /// <summary>
        /// Five segments: the branch Guid, then the client's and the branch's coordinates as
        /// decimals. Decimals also use the current culture and keep the scale they were created
        /// with, so 19.50m prints as 19.50.
        /// </summary>
        public async static Task<Transaction<EntregaCostoEnvio>> GetCostoEnvio(Guid id_sucursal, decimal clienteLat, decimal clienteLng, decimal sucursalLat, decimal sucursalLng)
        {
            return await APIService.Get<EntregaCostoEnvio>(string.Format("{0}/api/Informacion/Cliente/CostoEnvio/{1}/{2}/{3}/{4}/{5}", APIService.URL, id_sucursal, clienteLat, clienteLng, sucursalLat, sucursalLng));
        }

        /// <summary>
        /// When id_socio is null, string.Format writes nothing for it, so the URL becomes
        /// InformacionSucursal//{id_sucursal}. The internal overload that takes only id_sucursal
        /// calls the route with a single segment instead.
        /// </summary>
        public async static Task<Transaction<SucursalInfo>> GetSucursalInfo(Guid? id_socio, Guid id_sucursal)
        {
            return await APIService.Get<SucursalInfo>(string.Format("{0}/api/Informacion/Cliente/InformacionSucursal/{1}/{2}", APIService.URL, id_socio, id_sucursal));
        }

        /// <summary>
        /// Lists favourites for an explicit id_cliente. GetComplementsFavorites narrows this to the
        /// complement ids of one product.
        /// </summary>
        public async static Task<Transaction<List<VProductoFavorito>>> GetFavoritesProducts(int id_cliente)
        {
            return await APIService.Get<List<VProductoFavorito>>(string.Format("{0}/api/Informacion/Cliente/ProductosFavoritos/{1}", APIService.URL, id_cliente));
        }

        /// <summary>
        /// The response is requested as object, so the caller receives an untyped payload and must
        /// cast or inspect it. The code is appended as given.
        /// </summary>
        public async static Task<Transaction<object>> RedeemCupon(string code)
        {
            return await APIService.Get<object>(APIService.URL + "/api/Informacion/Cliente/Cupon/" + code);
        }

        /// <summary>
        /// sucursal is a string, not a Guid, and is appended as given under /Sucursal/Menu rather
        /// than a Cliente route. The result is a nested Transaction&lt;SucursalInfo&gt;, while
        /// GetSucursalInfo returns a single wrapper.
        /// </summary>
        public async static Task<Transaction<Transaction<SucursalInfo>>> GetMenu(string sucursal)
        {
            return await APIService.Get<Transaction<SucursalInfo>>(APIService.URL + "/api/Informacion/Sucursal/Menu/" + sucursal);
        }

        /// <summary>
        /// The route order is branch then combo id. GetDescuento sends the same pair in the same
        /// order to the Descuento route.
        /// </summary>
        public async static Task<Transaction<Combo>> GetCombo(Guid id_sucursal, int id_combo)
        {
            return await APIService.Get<Combo>(string.Format("{0}/api/Informacion/Cliente/Combo/{1}/{2}", APIService.URL, id_sucursal, id_combo));           
        }

        public async static Task<Transaction<PedidoInfo>> GetProductosPedido(int id_pedido)
        {
            return await APIService.Get<PedidoInfo>(string.Format("{0}/api/Informacion/Cliente/Pedidos/Info/{1}", APIService.URL, id_pedido));
        }

        /// <summary>
        /// Both the pedido id and the branch Guid go into the path, in that order.
        /// </summary>
        public async static Task<Transaction<List<ChatInfo>>> GetChatsPedido(int id_pedido, Guid id_sucursal)
        {
            return await APIService.Get<List<ChatInfo>>(string.Format("{0}/api/Informacion/Cliente/Chat/PedidoChats/{1}/{2}", APIService.URL, id_pedido, id_sucursal));
        }

        /// <summary>
        /// The chat id and idUltimoMensaje fill the two segments in that order.
        /// </summary>
        public async static Task<Transaction<List<ChatMensajesInfo>>> GetMessages(int id_chat, int idUltimoMensaje)
        {
            return await APIService.Get<List<ChatMensajesInfo>>(string.Format("{0}/api/Informacion/Cliente/Chat/Mensajes/{1}/{2}", APIService.URL, id_chat, idUltimoMensaje));
        }

        internal async static Task<Transaction<Descuento>> GetDescuento(Guid id_sucursal, int id_combo)
        {
            return await APIService.Get<Descuento>(string.Format("{0}/api/Informacion/Cliente/Descuento/{1}/{2}", APIService.URL, id_sucursal, id_combo));
        }

        /// <summary>
        /// Overload of GetSucursalInfo with a single segment. A lone Guid binds here, while a Guid?
        /// plus a Guid binds to the public overload with two segments.
        /// </summary>
        internal async static Task<Transaction<SucursalInfo>> GetSucursalInfo(Guid id_sucursal)
        {
            return await APIService.Get<SucursalInfo>(string.Format("{0}/api/Informacion/Cliente/InformacionSucursal/{1}", APIService.URL, id_sucursal));
        }

        /// <summary>
        /// sistemaO and lastVersion are joined with a slash as the final two segments. A version
        /// such as 2.1.0 keeps its dots in the path.
        /// </summary>
        internal async static Task<Transaction<Transaction<bool>>> GetVersionApp(string sistemaO, string lastVersion)
        {
            return await APIService.Get<Transaction<bool>>(APIService.URL + "/api/Informacion/Cliente/App/UltimaVersion/" + sistemaO + "/" + lastVersion);
        }

        /// <summary>
        /// The product id sits in the middle of the route, before /Complementos, under /Producto
        /// rather than /Cliente.
        /// </summary>
        internal async static Task<Transaction<List<ProductoComplementos>>> GetComplementosProducto(int id_producto)
        {
            return await APIService.Get<List<ProductoComplementos>>(string.Format("{0}/api/Informacion/Producto/{1}/Complementos", APIService.URL, id_producto));
        }

        /// <summary>
        /// Uses the singular Pedido route with the pedido id then the branch Guid. Returns one
        /// PedidoResumenCliente, whereas GetPedidosCliente returns a list.
        /// </summary>
        internal async static Task<Transaction<PedidoResumenCliente>> GetInfoPedido(int idPedido, Guid idSucursal)
        {
            return await APIService.Get<PedidoResumenCliente>(string.Format( "{0}/api/Informacion/Cliente/Pedido/{1}/{2}" , APIService.URL , idPedido , idSucursal));
        }

        /// <summary>
        /// codeReference is formatted in as given, followed by the idSocio the caller passes rather
        /// than one read from AppEnvironment.
        /// </summary>
        internal async static Task<Transaction<Transaction<bool>>> ValidateReferenceCode(string codeReference , Guid idSocio)
        {
            return await APIService.Get<Transaction<bool>>(string.Format( "{0}/api/Informacion/Cliente/CodigoReferencia/{1}/{2}" , APIService.URL , codeReference , idSocio));
        }

        /// <summary>
        /// Lists VinculacionInfo from the VelnobexPuntos route. The total and the history come from
        /// GetVelnobexPuntos and GetHistoricoVelnobexPoints.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<VinculacionInfo>>>> GetListPoints()
        {
            return await APIService.Get<Transaction<List<VinculacionInfo>>>(APIService.URL + "/api/Informacion/Cliente/VelnobexPuntos");
        }

        internal async static Task<Transaction<List<Estado>>> GetEstados()
        {
            return await APIService.Get<List<Estado>>(APIService.URL + "/api/Informacion/Catalogos/Estados");
        }

        /// <summary>
        /// Overload without the activity id: five segments after Coordenada, with the same trailing
        /// slash when id_giroComercial is null. A call whose first argument is an int followed by
        /// two floats binds to the overload with six segments, because a float cannot convert
        /// implicitly to this overload's int pagina.
        /// </summary>
        internal async static Task<Transaction<Transaction<PaginationClass<List<SucursalClienteLogIn>>>>> GetSucursales(float latitud, float longitud, int pagina = 1, int totalElementos = 10, int? id_giroComercial = null)
        {
            return await APIService.Get<Transaction<PaginationClass<List<SucursalClienteLogIn>>>>(string.Format("{0}/api/Informacion/Cliente/Sucursales/Coordenada/{1}/{2}/{3}/{4}/{5}", APIService.URL, latitud, longitud, pagina, totalElementos,id_giroComercial));
        }

        /// <summary>
        /// A null optional value becomes an empty segment. Passing only coordinates gives
        /// .../CombosDescuentos/19.5/-99.1// with two trailing slashes.
        /// </summary>
        internal async static Task<Transaction<Transaction<SucursalCombosDescuentos>>> GetCombosDescuentos(float latitud, float longitud, int? idGiroComercial=null, Guid? idSucursalNegocio=null)
        {
            return await APIService.Get<Transaction<SucursalCombosDescuentos>>(string.Format("{0}/api/Informacion/Cliente/CombosDescuentos/{1}/{2}/{3}/{4}", APIService.URL, latitud, longitud, idGiroComercial , idSucursalNegocio));
        }

        /// <summary>
        /// Despite the name, sends entregaDistania through Put to the bare CostoEnvio route.
        /// GetCostoEnvio uses the same prefix but puts its values in path segments.
        /// </summary>
        internal async static Task<Transaction<List<EntregaHelper.EntregaCostoEnvioV2>>> GetCostoEnvio2(EntregaHelper.EntregaDistancia entregaDistania)
        {
            return await APIService.Put<List<EntregaHelper.EntregaCostoEnvioV2>>(APIService.URL + "/api/Informacion/Cliente/CostoEnvio" , entregaDistania);
        }

        internal async static Task<Transaction<Transaction<List<RepartoCostosFijosLimites>>>> GetRangosCostosFijos()
        {
            return await APIService.Get<Transaction<List<RepartoCostosFijosLimites>>>(APIService.URL+"/api/Informacion/Catalogos/RangosCostosFijos");
        }

        /// <summary>
        /// Coordinates only. Unlike GetPublicidad, this route does not append IdSocio.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<VelnobexPremios>>>> GetVelnobexPremios(float lat, float lng)
        {
            return await APIService.Get<Transaction<List<VelnobexPremios>>>(string.Format("{0}/api/Informacion/Catalogos/VelnobexPremios/{1}/{2}", APIService.URL, lat, lng));
        }

        /// <summary>
        /// Transaction&lt;int&gt; is requested through Get, so the points total arrives inside two
        /// Transaction layers.
        /// </summary>
        internal async static Task<Transaction<Transaction<int>>> GetVelnobexPuntos()
        {
            return await APIService.Get<Transaction<int>>(APIService.URL + "/api/Informacion/Cliente/VelnobexPuntos/Total");
        }

        internal async static Task<Transaction<Transaction<List<HistoricoVelnobexPuntosInfo>>>> GetHistoricoVelnobexPoints()
        {
            return await APIService.Get<Transaction<List<HistoricoVelnobexPuntosInfo>>>(APIService.URL + "/api/Informacion/Cliente/VelnobexPuntos/Historico");
        }

        /// <summary>
        /// Three segments: lat, lng and AppEnvironment.IdSocio, read at call time.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Publicidad>>>> GetPublicidad(float lat, float lng)
        {
            return await APIService.Get<Transaction<List<Publicidad>>>(string.Format("{0}/api/Informacion/Cliente/Publicidad/{1}/{2}/{3}", APIService.URL, lat, lng, AppEnvironment.IdSocio));
        }

        internal async static Task<Transaction<Transaction<List<GiroComercial>>>> GetGirosComerciales(float lat, float lng)
        {
            return await APIService.Get<Transaction<List<GiroComercial>>>(string.Format("{0}/api/Informacion/Cliente/GirosComerciales/{1}/{2}", APIService.URL, lat, lng));
        }

        internal async static Task<Transaction<Transaction<string>>> GetContact()
        {
            return await APIService.Get<Transaction<string>>(APIService.URL + "/api/Informacion/Catalogos/ContactoVelnobexWhatsApp");
        }

        /// <summary>
        /// The polygons are scoped by AppEnvironment.IdSocio alone, with no coordinates.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<ZonaUrbana>>>> GetPoligonos()
        {
            return await APIService.Get<Transaction<List<ZonaUrbana>>>(string.Format("{0}/api/Informacion/ZonasUrbanas/Poligonos/{1}", APIService.URL , AppEnvironment.IdSocio));
        }

        internal async static Task<Transaction<Transaction<List<CuponInfo>>>> GetCuponesDisponibles(float latitud, float longitud)
        {
            return await APIService.Get<Transaction<List<CuponInfo>>>(string.Format("{0}/api/Informacion/Cliente/Cupones/Disponibles/{1}/{2}", APIService.URL, latitud, longitud));
        }

        /// <summary>
        /// codigo is escaped, and null becomes an empty segment. sucursales is formatted in as
        /// given, and monto uses decimal formatting; a null for either leaves an empty segment.
        /// Code ABC with no extras gives .../Validar/ABC/lat/lng//.
        /// </summary>
        internal async static Task<Transaction<Transaction<CuponInfoCarrito>>> GetCupon(string codigo, float latitud, float longitud, string sucursales = null, decimal? monto = null)
        {
            return await APIService.Get<Transaction<CuponInfoCarrito>>(string.Format("{0}/api/Informacion/Cliente/Cupones/Validar/{1}/{2}/{3}/{4}/{5}", APIService.URL, Uri.EscapeDataString(codigo ?? string.Empty), latitud, longitud, sucursales, monto));
        }

        /// <summary>
        /// Coordinates plus IdSocio, reached here through the Clases namespace prefix; it is the
        /// same AppEnvironment property the other calls read.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<ComboCliente>>>> GetCombosDisponibles(float latitud, float longitud)
        {
            return await APIService.Get<Transaction<List<ComboCliente>>>(string.Format("{0}/api/Informacion/Cliente/Combo/CombosDisponibles/{1}/{2}/{3}", APIService.URL, latitud, longitud , Clases.AppEnvironment.IdSocio));
        }

        /// <summary>
        /// Escapes codigo like GetCupon but has no optional sucursales or amount segments.
        /// </summary>
        internal async static Task<Transaction<Transaction<CuponBusqueda>>> BuscarCupon(string codigo, float latitud, float longitud)
        {
            return await APIService.Get<Transaction<CuponBusqueda>>(string.Format("{0}/api/Informacion/Cliente/Cupones/Busqueda/{1}/{2}/{3}", APIService.URL, Uri.EscapeDataString(codigo ?? string.Empty), latitud, longitud));
        }

        /// <summary>
        /// No id is sent; the int comes back inside two Transaction layers.
        /// </summary>
        internal async static Task<Transaction<Transaction<int>>> GetNumMsjs()
        {
            return await APIService.Get<Transaction<int>>(APIService.URL + "/api/Informacion/Cliente/Chats/MensajesNuevos");
        }
        
        /// <summary>
        /// Lists every ChatInfo for the route. GetChatFavor, GetChatEnvio and GetChatTaxi each
        /// fetch one ChatInfo for a given service id.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<ChatInfo>>>> GetListChats()
        {
            return await APIService.Get<Transaction<List<ChatInfo>>>(APIService.URL + "/api/Informacion/Cliente/Chats");
        }

        /// <summary>
        /// busqueda is appended as given as the last segment of the V2 articles route.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<string>>>> GetCoincidencias(string busqueda)
        {
            return await APIService.Get<Transaction<List<string>>>(APIService.URL + "/api/Informacion/Cliente/Favor/Busqueda/Articulos/V2/" + busqueda);
        }

        /// <summary>
        /// GetEstatusEnvio and GetEstatusTaxi request the same EstatusServicio list type from the
        /// Envio and taxi routes.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<EstatusServicio>>>> GetEstatusFavor()
        {
            return await APIService.Get<Transaction<List<EstatusServicio>>>(APIService.URL + "/api/Informacion/Cliente/Favor/Estatus");
        }

        internal async static Task<Transaction<Transaction<List<EstatusServicio>>>> GetEstatusEnvio()
        {
            return await APIService.Get<Transaction<List<EstatusServicio>>>(APIService.URL + "/api/Informacion/Cliente/Envio/Estatus");
        }

        /// <summary>
        /// Returns a single ServicioEstatusActual. GetEstatusActualEnvio is the same call on the
        /// Envio route.
        /// </summary>
        internal async static Task<Transaction<Transaction<ServicioEstatusActual>>> GetEstatusActualFavor(int idServicio)
        {
            return await APIService.Get<Transaction<ServicioEstatusActual>>(string.Format("{0}/api/Informacion/Cliente/Favor/EstatusActual/{1}", APIService.URL, idServicio));
        }

        internal async static Task<Transaction<Transaction<ServicioEstatusActual>>> GetEstatusActualEnvio(int idServicio)
        {
            return await APIService.Get<Transaction<ServicioEstatusActual>>(string.Format("{0}/api/Informacion/Cliente/Envio/EstatusActual/{1}", APIService.URL, idServicio));
        }

        /// <summary>
        /// idEstatus is the only segment. GetTaxiInfo uses the TaxiServicioEspecifico route with a
        /// service id and also returns a list.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<InformacionTaxi>>>> GetTaxis(int idEstatus)
        {
            return await APIService.Get<Transaction<List<InformacionTaxi>>>(string.Format("{0}/api/Informacion/Cliente/TaxiServicio/{1}", APIService.URL, idEstatus));
        }

        internal async static Task<Transaction<Transaction<List<InformacionTaxi>>>> GetTaxiInfo(int idServicio)
        {
            return await APIService.Get<Transaction<List<InformacionTaxi>>>(string.Format("{0}/api/Informacion/Cliente/TaxiServicioEspecifico/{1}", APIService.URL, idServicio));
        }

        /// <summary>
        /// filtro is the only segment. The response is a PaginationClass, yet no page number or
        /// page size is sent.
        /// </summary>
        internal async static Task<Transaction<Transaction<PaginationClass<List<ServicioClienteInfo>>>>> GetFavores(int filtro)
        {
            return await APIService.Get<Transaction<PaginationClass<List<ServicioClienteInfo>>>>(string.Format("{0}/api/Informacion/Cliente/Servicio/Favor/Envio/{1}", APIService.URL, filtro));
        }

        /// <summary>
        /// The Favor and Envio versions return one ServicioEstatusActual; this taxi route returns a
        /// list of them.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<ServicioEstatusActual>>>> GetEstatusActualTaxi(int idServicio)
        {
            return await APIService.Get<Transaction<List<ServicioEstatusActual>>>(string.Format("{0}/api/Informacion/Cliente/TaxiServicioEstatusActual/{1}", APIService.URL, idServicio));
        }

        internal async static Task<Transaction<Transaction<List<EstatusServicio>>>> GetEstatusTaxi()
        {
            return await APIService.Get<Transaction<List<EstatusServicio>>>(APIService.URL + "/api/Informacion/Cliente/TaxiServicioEstatus");
        }

        /// <summary>
        /// GetCalificacionesFavor and GetCalificacionesTaxi request the same type from their own
        /// routes.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Models.Calificaciones.TipoCalificacionServicio>>>> GetCalificacionesEnvio()
        {
            return await APIService.Get<Transaction<List<Models.Calificaciones.TipoCalificacionServicio>>>(APIService.URL + "/api/Informacion/Cliente/Envio/TipoCalificaciones");
        }

        internal async static Task<Transaction<Transaction<List<Models.Calificaciones.TipoCalificacionServicio>>>> GetCalificacionesFavor()
        {
            return await APIService.Get<Transaction<List<Models.Calificaciones.TipoCalificacionServicio>>>(APIService.URL + "/api/Informacion/Cliente/Favor/TipoCalificaciones");
        }

        /// <summary>
        /// Four coordinates in order: origin latitude, origin longitude, destination latitude,
        /// destination longitude. ValidateZoneV2 adds AppEnvironment.IdSocio as a fifth segment.
        /// </summary>
        internal async static Task<Transaction<Transaction<bool>>> ValidateZone(double latO, double longO, double latD, double longD)
        {
            return await APIService.Get<Transaction<bool>>(string.Format("{0}/api/Informacion/Cliente/Servicio/Direcciones/ValidarZona/{1}/{2}/{3}/{4}", APIService.URL, latO, longO, latD, longD));
        }
        internal async static Task<Transaction<Transaction<bool>>> ValidateZoneV2(double latO, double longO, double latD, double longD)
        {
            return await APIService.Get<Transaction<bool>>(string.Format("{0}/api/Informacion/Cliente/Servicio/Direcciones/ValidarZona/{1}/{2}/{3}/{4}/{5}", APIService.URL, latO, longO, latD, longD,Clases.AppEnvironment.IdSocio));
        }

        /// <summary>
        /// Coordinates only. GetComisionFavorV2 also sends IdSocio and a service type.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Models.Comisiones.ComisionServicio>>>> GetComisionEnvio(double latitud, double longuitud)
        {
            return await APIService.Get<Transaction<List<Models.Comisiones.ComisionServicio>>>(string.Format("{0}/api/Informacion/Cliente/Envio/Comisiones/{1}/{2}", APIService.URL, latitud, longuitud));
        }

        /// <summary>
        /// Marked Obsolete, so every call site compiles with a warning.
        /// </summary>
        [Obsolete]
        internal async static Task<Transaction<Transaction<List<Models.Comisiones.ComisionServicio>>>> GetComisionFavor(double latitud, double longuitud)
        {
            return await APIService.Get<Transaction<List<Models.Comisiones.ComisionServicio>>>(string.Format("{0}/api/Informacion/Cliente/Favor/Comisiones/{1}/{2}", APIService.URL, latitud, longuitud));
        }
        /// <summary>
        /// tipoServicio is cast to int, so the enum's numeric value, not its name, forms the last
        /// segment. IdSocio sits directly after /Informacion and before /Cliente in this route.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Models.Comisiones.ComisionServicio>>>> GetComisionFavorV2(double latitud, double longuitud,TipoServicio tipoServicio)
        {
            return await APIService.Get<Transaction<List<Models.Comisiones.ComisionServicio>>>(string.Format("{0}/api/Informacion/{1}/Cliente/Comisiones/{2}/{3}/{4}", APIService.URL,AppEnvironment.IdSocio, latitud, longuitud,(int)tipoServicio));
        }

        /// <summary>
        /// Sends servicioEntregaDistancia through Put with IdSocio in the path. GetCostosFavor
        /// differs only by the Favor route.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Models.Comisiones.CostoServicio>>>> GetCostosEnvio(ServicioEntregaDistancia servicioEntregaDistancia)
        {
            return await APIService.Put<Transaction<List<Models.Comisiones.CostoServicio>>>(string.Format("{0}/api/Informacion/Cliente/Envio/CostoServicio/{1}",APIService.URL,Clases.AppEnvironment.IdSocio), servicioEntregaDistancia);
        }

        internal async static Task<Transaction<Transaction<List<Models.Comisiones.CostoServicio>>>> GetCostosFavor(ServicioEntregaDistancia servicioEntregaDistancia)
        {
            return await APIService.Put<Transaction<List<Models.Comisiones.CostoServicio>>>(string.Format("{0}/api/Informacion/Cliente/Favor/CostoServicio/{1}", APIService.URL,Clases.AppEnvironment.IdSocio), servicioEntregaDistancia);
        }

        /// <summary>
        /// Status history for one envio. GetListEstatusFavor is the same call on the Favor route.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<VServicioEstatus>>>> GetListEstatusEnvio(int idServicio)
        {
            return await APIService.Get<Transaction<List<VServicioEstatus>>>(string.Format("{0}/api/Informacion/Cliente/Envio/Estatus/{1}", APIService.URL, idServicio));
        }

        internal async static Task<Transaction<Transaction<List<VServicioEstatus>>>> GetListEstatusFavor(int idServicio)
        {
            return await APIService.Get<Transaction<List<VServicioEstatus>>>(string.Format("{0}/api/Informacion/Cliente/Favor/Estatus/{1}", APIService.URL, idServicio));
        }

        /// <summary>
        /// kmTotal is a double formatted with the current culture, and tipoVehiculo is sent as its
        /// int value.
        /// </summary>
        internal async static Task<Transaction<Transaction<Models.Comisiones.CostosTaxi>>> GetCostosTaxi(double latitud, double longitud, int tipoVehiculo, double kmTotal)
        {
            return await APIService.Get<Transaction<Models.Comisiones.CostosTaxi>>(string.Format("{0}/api/Informacion/Cliente/TaxiServicioCostoTotal/{1}/{2}/{3}/{4}", APIService.URL, latitud, longitud, tipoVehiculo, kmTotal));
        }

        internal async static Task<Transaction<Transaction<Models.PosicionesTaxi.Posicion>>> GetPositionTaxista(int idServicio)
        {
            return await APIService.Get<Transaction<Models.PosicionesTaxi.Posicion>>(string.Format("{0}/api/Informacion/Cliente/TaxiServicioUbicacion/{1}", APIService.URL, idServicio));
        }

        internal async static Task<Transaction<Transaction<List<Models.Calificaciones.TipoCalificacionServicio>>>> GetCalificacionesTaxi()
        {
            return await APIService.Get<Transaction<List<Models.Calificaciones.TipoCalificacionServicio>>>(APIService.URL + "/api/Informacion/Cliente/TaxiServicio/TipoCalificaciones");
        }

        /// <summary>
        /// codeQR goes into the path as given, before idServicio.
        /// </summary>
        internal async static Task<Transaction<Transaction<bool>>> ValidateCodeQRTaxi(string codeQR, int idServicio)
        {
            return await APIService.Get<Transaction<bool>>(string.Format("{0}/api/Informacion/Cliente/TaxiServicioValidarQR/{1}/{2}", APIService.URL, codeQR, idServicio));
        }

        internal async static Task<Transaction<Transaction<ChatInfo>>> GetChatFavor(int idServicio)
        {
            return await APIService.Get<Transaction<ChatInfo>>(string.Format("{0}/api/Informacion/Cliente/Favor/Chat/{1}", APIService.URL, idServicio));
        }

        internal async static Task<Transaction<Transaction<ChatInfo>>> GetChatEnvio(int idServicio)
        {
            return await APIService.Get<Transaction<ChatInfo>>(string.Format("{0}/api/Informacion/Cliente/Envio/Chat/{1}", APIService.URL, idServicio));
        }

        internal async static Task<Transaction<Transaction<ChatInfo>>> GetChatTaxi(int idServicio)
        {
            return await APIService.Get<Transaction<ChatInfo>>(string.Format("{0}/api/Informacion/Cliente/TaxiServicio/Chat/{1}", APIService.URL, idServicio));
        }

        /// <summary>
        /// Takes decimals rather than doubles, so the printed values keep their scale. The payload
        /// is a nullable int.
        /// </summary>
        internal async static Task<Transaction<Transaction<int?>>> ValidateCoordinatesZone(decimal latitud, decimal longitud)
        {
            return await APIService.Get<Transaction<int?>>(string.Format("{0}/api/Informacion/Cliente/Zona/ValidarZona/{1}/{2}", APIService.URL, latitud, longitud));
        }

        internal async static Task<Transaction<Transaction<List<MetodoPagoServicio>>>> GetInfoMetodosPagoServicios(int idTipoServicio)
        {
            return await APIService.Get<Transaction<List<MetodoPagoServicio>>>(string.Format("{0}/api/Informacion/Cliente/Servicios/MetodosPago/{1}", APIService.URL, idTipoServicio));
        }

        /// <summary>
        /// idServicio is a long, wider than the int service ids used elsewhere in this class.
        /// </summary>
        internal async static Task<Transaction<Transaction<ServicioClienteInfo>>> GetInfoServicio(long idServicio)
        {
            return await APIService.Get<Transaction<ServicioClienteInfo>>(string.Format("{0}/api/Informacion/Cliente/Servicio/{1}", APIService.URL, idServicio));
        }

        internal async static Task<Transaction<Transaction<double>>> GetDistanceBySuc(double latitud, double longitude, Guid idSucursal)
        {
            return await APIService.Get<Transaction<double>>(string.Format("{0}/api/Informacion/Cliente/Sucursal/Distancia/{1}/{2}/{3}", APIService.URL, latitud, longitude, idSucursal));
        }

        /// <summary>
        /// Returns the complement ids of one favourite product as long values.
        /// </summary>
        public async static Task<Transaction<Transaction<List<long>>>> GetComplementsFavorites(int idProducto)
        {
            return await APIService.Get<Transaction<List<long>>>(string.Format("{0}/api/Informacion/Cliente/ProductosFavoritos/Complementos/{1}",APIService.URL,idProducto));
        }

        /// <summary>
        /// The element type is a class nested in RequestPhoneViewModel, so this call depends on
        /// that view model.
        /// </summary>
        public async static Task<Transaction<Transaction<List<ViewModels.Phone.RequestPhoneViewModel.PrefijosTelefonicos>>>> GetInfoPrefijos()
        {
            return await APIService.Get<Transaction<List<ViewModels.Phone.RequestPhoneViewModel.PrefijosTelefonicos>>>(APIService.URL+ "/api/Informacion/Catalogos/PrefijosTelefonicos");
        }

        public async static Task<Transaction<Transaction<UrlSoporte>>> GetUrlSoporte()
        {
            return await APIService.Get<Transaction<UrlSoporte>>(APIService.URL + "/api/Informacion/Soporte/Velnobex");
        }

        /// <summary>
        /// tipo is a byte, formatted as a number after IdSocio.
        /// </summary>
        public async static Task<Transaction<Transaction<List<SocioLinks>>>> GetLinks(byte tipo)
        {
            return await APIService.Get<Transaction<List<SocioLinks>>>(string.Format("{0}/api/Informacion/Usuarios/Links/{1}/{2}", APIService.URL, AppEnvironment.IdSocio, tipo));
        }

        /// <summary>
        /// The RepartidorV2 route puts the caller's coordinates before IdSocio. GetContactosSocio
        /// uses the Repartidor route with IdSocio alone.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<ContactoSoporte>>>> GetContactos(double lat, double lng)
        {
            return await APIService.Get<Transaction<List<ContactoSoporte>>>(string.Format("{0}/api/Informacion/Socio/ContactoAdministrador/RepartidorV2/{1}/{2}/{3}", APIService.URL,lat,lng,AppEnvironment.IdSocio));
        }
        internal async static Task<Transaction<Transaction<List<ContactoSoporte>>>> GetContactosSocio()
        {
            return await APIService.Get<Transaction<List<ContactoSoporte>>>(string.Format("{0}/api/Informacion/Socio/ContactoAdministrador/Repartidor/{1}", APIService.URL, AppEnvironment.IdSocio));
        }
        /// <summary>
        /// Returns a list, although a single IdSocio is passed.
        /// </summary>
        internal async static Task<Transaction<Transaction<List<Socio>>>> GetSocio()
        {
            return await APIService.Get<Transaction<List<Socio>>>(string.Format("{0}/api/Informacion/InformacionSocio/{1}", APIService.URL, AppEnvironment.IdSocio));
        }

        public async static Task<Transaction<Transaction<SucursalProducto>>> GetProductoByID(int idProducto)
        {
            return await APIService.Get<Transaction<SucursalProducto>>(string.Format("{0}/api/Informacion/Cliente/Sucursal/Producto/{1}",APIService.URL,idProducto));
        }

        /// <summary>
        /// Despite the Get name, sends disponibilidadHorarioSucursal through Put and receives the
        /// V2 list type.
        /// </summary>
        public async static Task<Transaction<Transaction<List<Models.DisponibilidadSucursal.DisponibilidadHorarioSucursalV2>>>> GetDisponibilidadDelivery(Models.DisponibilidadSucursal.DisponibilidadHorarioSucursal disponibilidadHorarioSucursal)
        {
            return await APIService.Put<Transaction<List<Models.DisponibilidadSucursal.DisponibilidadHorarioSucursalV2>>>(APIService.URL + "/api/Informacion/Cliente/Zona/ValidarHorarioSucursal" ,disponibilidadHorarioSucursal);
        }

        /// <summary>
        /// Both this and GetConfiguracionesApp are keyed by IdSocio. This one reads the
        /// Cliente/ColoresApp route; the other reads Configuracion/Colores/Servicios.
        /// </summary>
        public async static Task<Transaction<Transaction<List<ColoresAplicacion>>>> GetColoresApp()
        {
            return await APIService.Get<Transaction<List<ColoresAplicacion>>>(string.Format("{0}/api/Informacion/Cliente/ColoresApp/{1}", APIService.URL, AppEnvironment.IdSocio));
        }

        public async static Task<Transaction<Transaction<List<ConfiguracionesApp>>>> GetConfiguracionesApp()
        {
            return await APIService.Get<Transaction<List<ConfiguracionesApp>>>(string.Format("{0}/api/Informacion/Configuracion/Colores/Servicios/{1}", APIService.URL,AppEnvironment.IdSocio));
        }

        /// <summary>
        /// Scoped by IdSocio only, with no client location.
        /// </summary>
        public async static Task<Transaction<Transaction<List<ubicacionNegocioDelivery>>>> GetDirInvitado()
        {
            return await APIService.Get<Transaction<List<ubicacionNegocioDelivery>>>(string.Format("{0}/api/Informacion/Socio/ubicacionesSucursales/Clientes/{1}", APIService.URL , AppEnvironment.IdSocio));
        }
        public async static Task<Transaction<Transaction<ZonaSucursal>>> GetIdSuc(int idZona)
        {
            return await APIService.Get<Transaction<ZonaSucursal>>(string.Format("{0}/api/Informacion/SucursalZona/{1}",APIService.URL,idZona));
        }

        /// <summary>
        /// Product id then branch Guid; the bool answer arrives inside two Transaction layers.
        /// </summary>
        public async static Task<Transaction<Transaction<bool>>> GetDispProduct(int idProducto, Guid idSucursal)
        {
            return await APIService.Get<Transaction<bool>>(string.Format( "{0}/api/Informacion/Cliente/InformacionSucursal/StockProductos/{1}/{2}" , APIService.URL , idProducto , idSucursal));
        }

        /// <summary>
        /// Under the Administrador route rather than Cliente.
        /// </summary>
        public async static Task<Transaction<Transaction<List<NotificacionCupon>>>> GetInfoCuponNot(int idCupon)
        {
            return await APIService.Get<Transaction<List<NotificacionCupon>>>(string.Format("{0}/api/Informacion/Administrador/Cupones/InfoCuponNotificacion/{1}", APIService.URL,idCupon));
        }

        /// <summary>
        /// Not under /api/Informacion: idZona fills the segment after /api/Socio.
        /// </summary>
        public async static Task<Transaction<Transaction<SpeiDatos>>> GetSpeiData(int idZona)
        {
            return await APIService.Get<Transaction<SpeiDatos>>(string.Format("{0}/api/Socio/{1}/Spei", APIService.URL,idZona));
        }

        /// <summary>
        /// tipo is the only segment; no socio or user id goes into the route.
        /// </summary>
        public async static Task<Transaction<Transaction<string>>> GetMsgUnsuscribe(int tipo)
        {
            return await APIService.Get<Transaction<string>>(string.Format("{0}/api/Informacion/DeleteMessages/{1}", APIService.URL, tipo));
        }
    }
}
