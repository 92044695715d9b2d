/*
 * Data holder pairing a Guid id_sucursal, an optional fecha, an Int16 tipo_menu and a pdf_url with
 * a Pages list of MenuArchivos.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class Menu
    {
        
        public Guid id_sucursal { get; set; }
        public DateTime? fecha { get; set; }
        public Int16 tipo_menu { get; set; }
        public string pdf_url { get; set; }
        public List<MenuArchivos> Pages { get; set; }
    }
}
