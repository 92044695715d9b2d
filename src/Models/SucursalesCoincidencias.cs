/*
 * Carries a branch match query with coordinates as float, unlike the Double of the search request
 * classes.
 */
using System;

namespace Velnobex.Models
{
    public class SucursalesCoincidencias
    {
        public float latitud { get; set; }
        public float longitud { get; set; }
        public String busqueda { get; set; }
        public Int32 numeroCoincidencias { get; set; }
        public Int32? idActividadComercial { get; set; }
        public Guid idSocio { get; set; }

    }
}
