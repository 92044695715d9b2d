/*
 * Carries a client token, a socket id, and a location given as strings.
 */
using System;
namespace Velnobex.Models
{
    public class LogInInfoCliente
    {
        public Guid token { get; set; }
        public string socketId { get; set; }
        public string latitud { get; set; }
        public string longitud { get; set; }
    }
}
