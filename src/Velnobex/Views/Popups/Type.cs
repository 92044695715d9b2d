/*
 * Five alert kinds numbered 0 to 4 in order; VelnobexPoints passes Success or Error to
 * AlertDialog.
 */
namespace Velnobex.Views.Popups
{
    public enum Type
    {
        Success,
        Warning,
        Error,
        Car,
        Ticket
    }
}
