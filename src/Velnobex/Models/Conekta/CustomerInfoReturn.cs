/*
 * Empty class that declares no properties.
 */
namespace Velnobex.Models.Conekta
{
    public class CustomerInfoReturn
    {
    }
}
