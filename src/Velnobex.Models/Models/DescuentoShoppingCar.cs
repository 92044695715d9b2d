/*
 * Turns a Descuento into a cart entry with its own quantity, copying the source discount's fields
 * when constructed.
 */
namespace Velnobex.Models
{
    public class DescuentoShoppingCar : Descuento
    {
        public DescuentoShoppingCar()
        {
        }

        /// <summary>
        /// Copies field by field, including QR, and sets Cantidad to 1; Codigos, Fotos and
        /// Productos remain shared with the source, id_socio keeps its default, and a null result
        /// throws NullReferenceException.
        /// </summary>
        public DescuentoShoppingCar(Descuento result )
        {
            this.ID = result.ID;
            this.activo = result.activo;
            this.Cantidad = 1;
            this.CantidadVendida = result.CantidadVendida;
            this.Codigos = result.Codigos;
            this.descripcion = result.descripcion;
            this.descuento = result.descuento;
            this.exclusivo = result.exclusivo;
            this.Fotos = result.Fotos;
            this.id_sucursal = result.id_sucursal;
            this.nombre = result.nombre;
            this.Productos = result.Productos;
            this.QR = result.QR;
            this.stock = result.stock;
            this.vigenciaFin = result.vigenciaFin;
            this.vigenciaInicio = result.vigenciaInicio;
            this.vigente = result.vigente;               

        }

        /// <summary>
        /// A new member; Descuento declares no _ID to hide.
        /// </summary>
        public int _ID { get; set; }
        public int Cantidad { get; set; }
        
    }
}
