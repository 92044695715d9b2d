/*
 * Carries a user's account settings (password, birth date, photo and phone), keyed by id_usuario.
 */
using System;

namespace Velnobex.Models
{
    public class ConfiguracionCuentaCliente
    {

        public int id_usuario { get; set; }
        public string contraseña { get; set; }
        public DateTime fechaNacimiento { get; set; }
        public string foto { get; set; }
        public string celular { get; set; }

    }
}
