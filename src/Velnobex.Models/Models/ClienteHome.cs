/*
 * Groups commercial activity entries and advertising items; both lists start empty rather than
 * null.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ClienteHome
    {
        public List<ActividadComercialInfo> ActividadesComerciales { get; set; } = new List<ActividadComercialInfo>();
        public List<Publicidad> Publicidad { get; set; } = new List<Publicidad>();
    }
}
