/*
 * Holds one advertisement record. fotoURL has no setter and is rebuilt on every read by joining
 * APIService.URL, a slash and foto.
 */
using System;
using Velnobex.Services;

namespace Velnobex.Models
{
    public class Publicidad
    {
        public Int64    ID              { get; set; }
        public String   foto            { get; set; }
        /// <summary>
        /// A null foto concatenates as an empty string, so the result then ends in a bare slash.
        /// </summary>
        public String   fotoURL         { get { return APIService.URL + "/" + foto; } }
        public Boolean  activa          { get; set; }
        public DateTime? fechaCreacion  { get; set; } 
        public Int32    id_tipo_publicidad { get; set; }
        public Guid?    id_sucursal     { get; set; }
        public Int32?    id_producto    { get; set; }
        public String   codigoCortoCombo    { get; set; }
        public String   codigoCupon     { get; set; }
    }
}
