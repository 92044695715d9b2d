/*
 * Saved client address: its ID, the owning client's ID, a name, street parts, city, state, decimal
 * coordinates, reference, full address text, a favourite flag and an optional urban-zone ID.
 */
namespace Velnobex.Models
{
    public class DireccionModel
    {
        public int ID { get; set; }
        public int id_cliente { get; set; }
        public string nombre { get; set; }
        public string calle { get; set; }
        public string numeroExterior { get; set; }
        public string numeroInterior { get; set; }
        public string colonia { get; set; }
        public string ciudad { get; set; }
        public string estado { get; set; }
        /// <summary>
        /// codigoPostal and CP both carry the postal code, as a number and as text. Nothing in this
        /// class ties one to the other.
        /// </summary>
        public int codigoPostal { get; set; }
        public string CP { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public string referencia { get; set; }
        public string direccion { get; set; }
        public bool favorita { get; set; }
        public int? id_zona_urbana { get; set; }
    }
}
