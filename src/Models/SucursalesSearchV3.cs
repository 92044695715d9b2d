/*
 * Carries a paged branch search with position, text, an optional activity filter and a partner;
 * page starts at 1 and pageSize at 30.
 */
using System;
using System.Text.Json;

namespace Velnobex.Models
{
    public class SucursalesSearchV3
    {
        public Double lat { get; set; }
        public Double lng { get; set; }
        public String search { get; set; }
        public Int32? idActividadComercial { get; set; }
        public Guid idSocio { get; set; }
        public Int32 page { get; set; } = 1;
        public Int32 pageSize { get; set; } = 30;
    }
}
