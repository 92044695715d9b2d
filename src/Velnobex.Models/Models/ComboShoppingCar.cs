/*
 * Turns a Combo into a cart entry with its own quantity, copying the source combo's fields when
 * constructed.
 */
namespace Velnobex.Models
{
    public class ComboShoppingCar : Combo
    {
        public ComboShoppingCar(){}

        /// <summary>
        /// Copies field by field and sets Cantidad to 1; Codigos, Fotos and Productos stay shared
        /// references to the source lists. QR, id_socio and comentario keep their defaults, and a
        /// null result throws NullReferenceException.
        /// </summary>
        public ComboShoppingCar(Combo result )
        {
            this.ID = result.ID;
            this.activo = result.activo;
            this.Cantidad = 1;
            this.CantidadVendida = result.CantidadVendida;
            this.Codigos = result.Codigos;
            this.descripcion = result.descripcion;
            this.exclusivo = result.exclusivo;
            this.Fotos = result.Fotos;
            this.id_sucursal = result.id_sucursal;
            this.nombre = result.nombre;
            this.precioCombo = result.precioCombo;
            this.precioRegular = result.precioRegular;
            this.Productos = result.Productos;
            this.stock = result.stock;
            this.vigenciaFin = result.vigenciaFin;
            this.vigenciaInicio = result.vigenciaInicio;
            this.vigente = result.vigente;            
           }

        /// <summary>
        /// This int _ID hides the Guid _ID inherited from Combo.
        /// </summary>
        public int _ID { get; set; }
        public int Cantidad { get; set; }
        

    }
}
