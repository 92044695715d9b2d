/*
 * Describes a coupon shown to a client: value, amount type, applicable type, remaining count, an
 * optional cap, grouped descriptions and participating branches. TipoDescripcionCupon groups
 * CuponInformacion entries under a description-type name. CuponInfoCarrito pairs a validity flag
 * with a CuponInfo.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class CuponInfo
    {
        public int ID { get; set; }
        public string nombre { get; set; }
        public string nombreSucursal { get; set; }
        public string codigo { get; set; }
        public decimal valor { get; set; }
        /// <summary>
        /// Each type appears twice, once as a byte code here and once as text below, as with
        /// id_tipo_cupon_aplicable and tipoCuponAplicable.
        /// </summary>
        public byte id_tipo_monto { get; set; }
        public string tipoMonto { get; set; }
        public byte id_tipo_cupon_aplicable { get; set; }
        public string tipoCuponAplicable { get; set; }
        public int cantidadDisponible { get; set; }
        public bool HasDetail { get; set; }
        public List<TipoDescripcionCupon> CuponDescripcion { get; set; }
        /// <summary>
        /// Each entry repeats the coupon id and adds the branch's Guid, name and photo.
        /// </summary>
        public List<SucursalCupon> SucursalesParticipantes { get; set; }
        public decimal montoMaximo { get; set; }
        public bool aplicableMontoMaximo { get; set; }

    }

    public class TipoDescripcionCupon 
    {
        public string tipoCuponDescripcion { get; set; }
        public List<CuponInformacion> Informacion { get; set; }
    }

    public class SucursalCupon
    {
        public int id_cupon { get; set; }
        public Guid id_sucursal { get; set; }
        public string sucursal { get; set; }
        public string foto { get; set; }
    }

    public class CuponInformacion
    {
        public long ID { get; set; }
        public int id_cupon { get; set; }
        public string descripcion { get; set; }
        public byte id_tipo_descripcion { get; set; }
        public bool activa { get; set; }
    }

    public class CuponInfoCarrito
    {
        public bool valido { get; set; }
        public CuponInfo Cupon { get; set; }        
    }
}
