/*
 * Carries an email, phone and verification code to be checked.
 */
namespace Velnobex.Models
{
    public class VerificarCodigo
    {
        public string correo { get; set; }
        public string celular { get; set; }
        public string codigoVerificacion { get; set; }
    }
}
