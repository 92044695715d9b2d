/*
 * Client profile: user ID and linked Usuario, photo, manual-registration flag, two
 * payment-provider customer IDs, birth date, status, points total and code. The address and card
 * lists default to null.
 */
using System;
using System.Collections.Generic;
using Velnobex.ViewModels.Conekta;

namespace Velnobex.Models
{
    public class Cliente
    {
        public int id_usuario { get; set; }
        public Usuario Usuario { get; set; }
        public string foto { get; set; }
        public bool registroManual { get; set; }
        public string openpayId { get; set; }
        public string id_customer_conekta { get; set; }
        public DateTime fechaNacimiento { get; set; }
        public int status { get; set; }
        public int totalVelnobexPuntos { get; set; }
        public string codigoVelnobex { get; set; }
        public List<DireccionCliente> Direcciones { get; set; }
        public List<UsuarioTarjetas> Tarjetas { get; set; }
    }
}
