/*
 * Holds two constant key strings whose values equal their names.
 */
namespace Velnobex.Views.Favors
{
    public static class PreferenceKey
    {
        public const string productos = "productos";
        public const string frecuentes = "frecuentes";
    }
}
