/*
 * Named integer codes 8 through 14; the class holds only constants and has no behavior.
 */
namespace Velnobex.Clases
{
    public class GirosComerciales
    {       
        public const int VER_MAS = 8;
        public const int RESTAURANTES = 9;
        public const int SUPER = 10;

        public const int FARMACIAS = 11;

        public const int TECNOLOGIA = 12;
        public const int BELLEZA = 13;

        public const int VINOS = 14;
    }
}
