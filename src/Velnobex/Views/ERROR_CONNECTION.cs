/*
 * Three connection error kinds with default values zero, one and two.
 */
namespace Velnobex.Views
{
    public enum ERROR_CONNECTION
    {
        APP_INIT,
        INTERNET,
        API
    }
}
