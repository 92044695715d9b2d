/*
 * Service type codes two and three, which the chat list titles Envío and Favor.
 */
namespace Velnobex.ViewModels
{
    public enum TipoServicio
    {
        ENVIO = 2,
        FAVOR = 3
    }
}
