/*
 * Carries a user record as plain settable properties with no validation or logic; registroManual
 * is a bare boolean flag.
 */
namespace Velnobex.Models
{
    public class Usuario
    {
        public int ID { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string celular { get; set; }
        public bool registroManual { get; set; }
    }
}
