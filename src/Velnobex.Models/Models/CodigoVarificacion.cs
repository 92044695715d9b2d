/*
 * Pairs a shape carrying email, phone and verification code with one carrying a validity flag and
 * email.
 */
namespace Velnobex.Models
{
    public class CodigoVarificacion
    {
        public string correo { get; set; }
        public string celular { get; set; }
        public string codigoVerificacion { get; set; }
    }

    public class CodigoValidado
    {
        public bool valido { get; set; }
        public string correo { get; set; }
    }
}
