/*
 * Login request carrying partner id, credentials, location strings, socket, device token, account
 * type and OS.
 */
using Velnobex.Clases;
using System;
using Xamarin.Essentials;

namespace Velnobex.Models
{
    public class LogInParametros
    {
        public Guid idSocio { get; set; }
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string latitud { get; set; }
        public string longitud { get; set; }
        public string socketId { get; set; }
        public string tokenDispositivo { get; set; }
        public AccountType AccountType { get; set; }
        public MobileOperatingSystemType OS { get; set; }
        /// <summary>
        /// Has no setter and reads AppInfo.VersionString on each access, so it reports the running
        /// app's version.
        /// </summary>
        public string version
        {
            get
            {
                return AppInfo.VersionString;
            }
        }
    }
}
