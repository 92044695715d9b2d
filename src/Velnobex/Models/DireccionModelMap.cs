/*
 * Declares DireccionModelMap as a class with no members or behavior.
 */
namespace Velnobex.Models
{
    public class DireccionModelMap
    {
    }
}
