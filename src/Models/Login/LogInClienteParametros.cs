/*
 * Carries login credentials together with socket, device-token and state strings.
 */
namespace Velnobex.Models
{
    public class LogInClienteParametros
    {
        public string correo { get; set; }
        public string contraseña { get; set; }

        public string socketId { get; set; }
        public string tokenDispositivo { get; set; }
        public string estado { get; set; }

    }
}
