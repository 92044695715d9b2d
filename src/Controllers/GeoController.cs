/*
 * Declares an empty controller class with no members or behavior.
 */
namespace Velnobex.Controller
{
    public class GeoController
    {
    }
}
