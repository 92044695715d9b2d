/*
 * Data holder whose two computed properties prefix the stored urlPortada and urlProducto with
 * APIService.URL and a slash. A null path interpolates as empty, leaving the base followed by a
 * trailing slash.
 */
using System;
using Velnobex.Services;

namespace Velnobex.Models
{
    public class VelnobexPremios
    {
        public int ID { get; set; }
        public string nombre { get; set; }
        public string descripción { get; set; }
        public int valorVelnobexPuntos { get; set; }
        public string urlPortada { get; set; }
        public string urlProducto { get; set; }
        /// <summary>
        /// Evaluated on every read, so a change to APIService.URL or to the path shows up at once.
        /// For example, base B and path img/a.png give B/img/a.png.
        /// </summary>
        public string urlPortadaApi => $"{ APIService.URL }/{urlPortada}";
        public string urlProductoApi => $"{ APIService.URL }/{urlProducto}";
        public int stock { get; set; }
        public bool? activo { get; set; }
        public DateTime fecha { get; set; }
    }



}
