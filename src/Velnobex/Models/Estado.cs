/*
 * Wraps a single string property named estado in a class.
 */
namespace Velnobex.Models
{
    public class Estado
    {
        public string estado { get; set; }
    }
}
