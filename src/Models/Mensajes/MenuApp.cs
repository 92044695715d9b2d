/*
 * A pair of strings naming a menu item and its description.
 */
namespace Velnobex.Models
{
    public class MenuApp
    {
        public string Item { get; set; }
        public string Descripcion { get; set; }
    } 
}
