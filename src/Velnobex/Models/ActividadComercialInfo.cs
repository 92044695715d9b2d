/*
 * Business activity with an ID, a name, and lists of branches and commercial lines. Both lists
 * start empty rather than null.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ActividadComercialInfo
    {
        public int ID { get; set; }
        public string actividad { get; set; }
        public List<SucursalClienteLogIn> Sucursales { get; set; } = new List<SucursalClienteLogIn>();
        public List<GiroComercialInfo> GirosComerciales { get; set; } = new List<GiroComercialInfo>();
    }
}
