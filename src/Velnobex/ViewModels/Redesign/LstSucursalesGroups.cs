/*
 * A list of branch search results that also carries a group ID and category title.
 */
using System.Collections.Generic;
using Velnobex.Models;

namespace Velnobex.ViewModels.Redesign
{
    public class LstSucursalesGroups : List<SucursalSearchResponse>
    {
        public int ID { get; set; }
        public string Categoria { get; set; }
    }
}
