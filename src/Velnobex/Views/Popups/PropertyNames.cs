/*
 * Four string constants, each equal to its own name, so they can stand in for property names as
 * text.
 */
namespace Velnobex.Views.Popups
{
    public static class PropertyNames
    {
        public const string Nombre = "Nombre";
        public const string Numero = "Numero";
        public const string Calle = "Calle";
        public const string Referencias = "Referencias";
    }
}
