/*
 * Carries the fields of a client registration, including the account type and whether the sign-up
 * was manual.
 */
namespace Velnobex.Models
{
    public class NuevoCliente
    {
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string celular { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string foto { get; set; }
        public bool registroManual { get; set; }
        /// <summary>
        /// Nothing here checks this value, and it may be left null.
        /// </summary>
        public string codigoVelnobex { get; set; }
        public AccountType id_tipo_registro { get; set; }
    }
}
