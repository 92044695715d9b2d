/*
 * Describes one service request as plain serializable classes with no logic. ServicioClienteInfo
 * gathers the articles, the origin and destination addresses, the status history, two client
 * records, the payment and the ratings, and every part carries its own id_servicio.
 * ServicioPagoEnvioInfo and ServicioPagoFavorInfo hold subsets of ServicioPago's fields. Object
 * and list properties have no initializer, so they stay null until assigned.
 */
using System.Collections.Generic;
using System;

namespace Velnobex.Models
{
    public class ServicioClienteInfo
	{
        public Int64 id_servicio { get; set; }
        public Int32 id_cliente { get; set; }
        public Int32 id_estatus { get; set; }
        public Int32 id_tipo_servicio { get; set; }
        /// <summary>
        /// Not nullable, so a missing value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime fechaCreacion { get; set; }
        public String comentario { get; set; }
        public String comentarioRechazo { get; set; }
        /// <summary>
        /// id_sucursal_reparto and kmDestinoCliente may be null, unlike the other scalar fields of
        /// this class.
        /// </summary>
        public Guid? id_sucursal_reparto { get; set; }
        public Decimal? kmDestinoCliente { get; set; }
        public List<ServicioArticulos> Articulos { get; set; }
        /// <summary>
        /// Origin and destination share one type and are told apart only by which property holds
        /// them.
        /// </summary>
        public VServicioDirecciones DireccionOrigen { get; set; }
        public VServicioDirecciones DireccionDestino { get; set; }
        public List<ServicioEstatusInfo> Estatus { get; set; }
        /// <summary>
        /// Both client records use ServicioClientes and differ only by property name.
        /// </summary>
        public ServicioClientes ClienteProporciona { get; set; }
        public ServicioClientes ClienteRecibe { get; set; }
        public ServicioPago Pago { get; set; }
        public List<VServicioCalificaciones> Calificaciones { get; set; }
    }

    /// <summary>
    /// Stores calificacion as a plain Int32; nothing here limits its range.
    /// </summary>
    public class VServicioCalificaciones
    {
        public Int64 ID { get; set; }
        public Int64 id_servicio { get; set; }
        public Int32 id_tipo_servicio { get; set; }
        public Int32 id_tipo_calificacion { get; set; }
        public String tipoCalificacion { get; set; }
        public Int32 calificacion { get; set; }
        public String comentario { get; set; }
    }

    public class ServicioPago
    {
        public Int64  id_servicio            {get; set;}
        public DateTime fechaPago            {get; set;}
        public Int32  id_metodo_pago         {get; set;}
        public Decimal costoEstimadoProductos {get; set;}
        public Decimal costoProductos         {get; set;}
        public Decimal costoEnvio             {get; set;}
        public Decimal costoEstimadoTotal    {get; set;}
        public Decimal costoTotalFavor       {get; set;}
        public Decimal propina               {get; set;}
        /// <summary>
        /// pagadoCon is a Decimal and pagaCon a String, and nothing in this class relates them.
        /// </summary>
        public Decimal pagadoCon             {get; set;}
        public String  quienRecibe            {get; set;}
        public Decimal  cambioEntregado      {get; set;}
        public String  pagaCon               {get; set;}
        /// <summary>
        /// iva and comisionVelnobex are the only nullable amounts, and only ServicioPago has them,
        /// so copying into the two Info payment classes drops them.
        /// </summary>
        public Decimal? iva { get; set; }
        public Decimal? comisionVelnobex { get; set; }
    }

    public class ServicioClientes
    {
        public Int64 id_servicio { get; set; }
        public Int32 id_tipo_usuario_envio { get; set; }
        public Int32 id_tipo_persona { get; set; }
        public String nombre { get; set; }
        public String parentesco { get; set; }
    }

    /// <summary>
    /// Carries only the shipping-related part of ServicioPago, with no product costs or estimates.
    /// </summary>
    public class ServicioPagoEnvioInfo
    {
        public Int64  id_servicio              {get; set;}
        public DateTime fechaPago              {get; set;}
        public Int32  id_metodo_pago         {get; set;}
        public Decimal  costoEnvio              {get; set;}
        public Decimal  costoTotalFavor        {get; set;}
        public Decimal  propina               {get; set;}
        public Decimal  pagadoCon             {get; set;}
        public String   quienRecibe            {get; set;}
        public Decimal  cambioEntregado      {get; set;}
        public String   pagaCon               {get; set;}
    }

    /// <summary>
    /// Matches ServicioPago except for iva and comisionVelnobex.
    /// </summary>
    public class ServicioPagoFavorInfo
    {
        public Int64  id_servicio              {get; set;}
        public DateTime fechaPago              {get; set;}
        public Int32  id_metodo_pago         {get; set;}
        public Decimal costoEstimadoProductos {get; set;}
        public Decimal costoProductos         {get; set;}
        public Decimal costoEnvio             {get; set;}
        public Decimal costoEstimadoTotal    {get; set;}
        public Decimal costoTotalFavor       {get; set;}
        public Decimal propina               {get; set;}
        public Decimal pagadoCon             {get; set;}
        public String  quienRecibe            {get; set;}
        public Decimal  cambioEntregado      {get; set;}
        public String   pagaCon               {get; set;}
    }

    public class ServicioArticulos
    {
        public Int64 ID             { get; set; }
        public Int64 id_servicio    { get; set; }
        public Int64 id_articulo    { get; set; }
        public String nombre         { get; set; }
        public Int32 cantidad       { get; set; }
        public String foto           { get; set; }
        /// <summary>
        /// JsonIgnore keeps VisibleImage and VisibleIcon out of JSON in both directions, so after
        /// deserialization both are false until code sets them.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Boolean VisibleImage { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Boolean VisibleIcon { get; set; }
    }

    public class VServicioDirecciones
    {
        public Int64    id_servicio_direccion  { get; set; }
        public Int64    id_servicio            { get; set; }
        public Int32    id_tipo_servicio       { get; set; }
        public String   tipoServicio           { get; set; }
        public Int32    id_tipo_direccion      { get; set; }
        public String   tipoDireccion          { get; set; }
        public Boolean  activa                 { get; set; }
        /// <summary>
        /// Nullable, so an address row may exist without an id_direccion.
        /// </summary>
        public Int64?   id_direccion            { get; set; }
        public String   pais                    { get; set; }
        public String calle { get; set; }
        public String colonia { get; set; }
        public String numeroInterior { get; set; }
        public String numeroExterior { get; set; }
        public String ciudad { get; set; }
        public String estado { get; set; }
        /// <summary>
        /// codigoPostal and CP are both kept. An Int32 cannot hold leading zeros, so "01000" stored
        /// as a number reads back as 1000.
        /// </summary>
        public Int32 codigoPostal { get; set; }
        public String CP { get; set; }
        public Decimal latitud { get; set; }
        public Decimal longitud { get; set; }
        public String referencia { get; set; }
    }

    /// <summary>
    /// VServicioEstatus below has the same fields plus id_tipo_usuario.
    /// </summary>
    public class ServicioEstatusInfo
    {
        public Int64 id_servicio { get; set; }
        public Int32 id_estatus { get; set; }
        public String estatus  { get; set; }
        public DateTime fechaRegistro  { get; set; }
    }

    public class VServicioEstatus
    {
        public Int64 id_servicio       { get; set; }
        public Int32 id_estatus        { get; set; }
        public Int32 id_tipo_usuario   { get; set; }
        public String estatus           { get; set; }
        public DateTime fechaRegistro  { get; set; }
    }
}
