/*
 * Logout payload whose id_socio is filled from AppEnvironment.IdSocio when each instance is
 * created.
 */
using Velnobex.Clases;
using System;

namespace Velnobex.Models
{
    public class UsuarioLogOut
    {
        public Guid id_socio { get; set; } = AppEnvironment.IdSocio;
        public string correo { get; set;}
        public string contraseña { get; set; }
        
    }
}
