/*
 * Two-valued enum: No is 0 and Si is 1.
 */
namespace Velnobex.Views.Popups
{
    public enum Evento
    {
        No = 0,
        Si = 1
    }
}
