/*
 * Class with no members, so it carries no data of its own.
 */
namespace Velnobex.Models
{
    public class CargoOP
    {
    }
}
