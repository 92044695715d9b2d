/*
 * Class without members, so it holds no data.
 */
namespace Velnobex.Models.Conekta
{
    public class AntifraudInfoReturn
    {
    }
}
