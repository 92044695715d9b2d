/*
 * A business category holding an id, name, color, icon URL string and two visibility flags.
 */
namespace Velnobex.Models
{
    public class GiroComercial
    {
        public int ID { get; set; }
        public string giro { get; set; }
        public string colorItem { get; set; }
        public string iconUrl { get; set; }
        public bool VisibleAnimation { get; set; }
        public bool VisibleIcon { get; set; }
    }
}
