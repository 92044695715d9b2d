/*
 * Request shapes for Apple sign-in. ClienteSignUpApple carries profile and credentials for
 * registration. LogInApple carries the Apple id plus socket, device token and app version for
 * login.
 */
namespace Velnobex.Models
{
    public class ClienteSignUpApple
    {
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string celular { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string foto { get; set; }
        public string appleID { get; set; }
        public string codigoVelnobex { get; set; }
    }

    public class LogInApple
    {
        public string appleID { get; set; }
        public string socketId { get; set; }
        public string tokenDispositivo { get; set; }
        public string version { get; set; }
    }
}
