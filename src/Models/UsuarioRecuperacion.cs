/*
 * Password-recovery payload: the code, the account email and the new password.
 */
namespace Velnobex.Models
{
    public class UsuarioRecuperacion
    {
        public string codigo { get; set; }
        public string correo { get; set; }
        public string nuevaContraseña { get; set; }
    }
}
