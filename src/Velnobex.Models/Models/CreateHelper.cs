/*
 * Carries a login flag, reference code and phone, defaulting to false and null.
 */
namespace Velnobex.Models
{
    public class CreateHelper
    {
        public bool IsLogin { get; set; } = false;
        public string CodeReference { get; set; } = null;
        public string Celular { get; set; } = null;
    }
}
