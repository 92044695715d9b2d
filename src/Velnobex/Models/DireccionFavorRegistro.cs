/*
 * Address entry: optional ID, country, street, neighbourhood, inner and outer numbers, city,
 * state, decimal coordinates, reference, optional zone ID and a map-origin flag.
 */
namespace Velnobex.Models
{
    public class DireccionFavorRegistro
    {
        public int? id_direccion { get; set; }
        public string pais { get; set; }
        public string calle { get; set; }
        public string colonia { get; set; }
        public string numeroInterior { get; set; }
        public string numeroExterior { get; set; }
        public string ciudad { get; set; }
        public string estado { get; set; }
        /// <summary>
        /// The postal code is held twice, as an int and as text in CP, and nothing here keeps the
        /// two in step.
        /// </summary>
        public int codigoPostal { get; set; }
        public string CP { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public string referencia { get; set; }
        public int? idZona { get; set; }
        public bool isDirectionMap { get; set; }
    }
}
