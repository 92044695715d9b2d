/*
 * A selectable category holding an id, a name, a selection flag and a LstSucursalesGroups value.
 */
using Velnobex.ViewModels.Redesign;

namespace Velnobex.Models
{
    public class Giros
    {
        public int ID { get; set; }
        public string Categoria { get; set; }
        public bool IsSelected { get; set; }
        public LstSucursalesGroups SucursalesGiro { get; set; }
    }
}
