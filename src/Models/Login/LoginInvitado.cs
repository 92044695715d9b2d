
/*
 * Holds a guest login's session and user. The user starts out as a new, non-null Cliente.
 */
namespace Velnobex.Models
{
    public class LogInInvitado
    {
        public Sesion MiSesion { get; set; }
        /// <summary>
        /// Unlike LogInCliente, MiUsuario is created here, so reading it before it is filled does
        /// not return null.
        /// </summary>
        public Cliente MiUsuario { get; set; } = new Cliente();
    }

    public class LoginInvitadoParametros
    {
        public string socketId { get; set; }
        public MobileOperatingSystemType OS { get; set; }
    }
}
