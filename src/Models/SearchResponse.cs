/*
 * Groups search results into partner, branch and product lists, each null until assigned.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class SearchResponse
    {
        public List<Socio> Socio { get; set; }
        public List<SucursalSearchResponse> Sucursals { get; set; }
        public List<ProductosSearchResponse> Productos { get; set; }
    }
}
