/*
 * Describes a product's add-on group at a branch: required flag, selection type, option cap, order
 * and active flag; id_socio and usuario may be null.
 */
using System;
namespace Velnobex.Models
{
    public class Complementos
    {
        public long ID { get; set; }
        public Guid? id_socio { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_producto { get; set; }
        public string nombre { get; set; }
        public bool obligatorio { get; set; }
        public int tipo_seleccion { get; set; }
        public short max_opciones { get; set; }
        public short secuencia { get; set; }
        public bool activo { get; set; }
        public int? usuario { get; set; }
    }
}
