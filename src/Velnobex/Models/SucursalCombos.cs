/*
 * Data holder for a combo entry. IsCombo starts true on every new instance, while IsDescuento and
 * IsAvailable start false until set.
 */
namespace Velnobex.Models
{
    public class SucursalCombos
    {
        public int ID { get; set; }
        public string nombre { get; set; }
        public decimal precio { get; set; }
        public int stock { get; set; }
        public string codigo { get; set; }
        public string foto { get; set; }
        public bool IsDescuento { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsCombo { get; set; } = true;
    }
}
