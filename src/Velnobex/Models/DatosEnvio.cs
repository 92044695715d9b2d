/*
 * Shipping request that holds a coordinate pair and a list of branches.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class DatosEnvio
    {
        public Coordenadas coordenadas { get; set; }
        public List<Sucursal> sucursales { get; set; }
    }
}
