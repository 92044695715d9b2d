/*
 * Holds what a client's login returns: the session, the user, and the lists of branches, combos,
 * discounts, order statuses, business lines and saved cards. The containers have no logic, so the
 * only rules are the starting values. Most lists start empty. MetodosPago and DireccionesCliente
 * have no initializer, so they stay null unless the payload fills them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velnobex.Models
{
    public class LogInCliente
    {
        public Sesion MiSesion { get; set; }
        public Cliente MiUsuario { get; set; }
        /// <summary>
        /// Starts null rather than empty, so code that reads the chats has to handle null before it
        /// enumerates them.
        /// </summary>
        public List<ChatInfo> MisChats { get; set; } = null;
        
        /// <summary>
        /// Starts null, so a login without this value leaves it null.
        /// </summary>
        public Anuncio Anuncio { get; set; } = null;
        public List<MetodoPago> MetodosPago { get; set; }
        public List<ClientesDirecciones> DireccionesCliente { get; set; }
        public List<SucursalClienteLogIn> Sucursales { get; set; } = new List<SucursalClienteLogIn>();
        public List<ComboClienteLogIn> Combos { get; set; } = new List<ComboClienteLogIn>();
        /// <summary>
        /// Sits next to Combos but has a different element type, SucursalCombos, so the two lists
        /// are filled and read on their own.
        /// </summary>
        public List<SucursalCombos> Combos2 { get; set; } = new List<SucursalCombos>();
        public List<DescuentoClienteLogIn> Descuentos { get; set; } = new List<DescuentoClienteLogIn>();
        public List<EstatusPedido> EstatusPedidos { get; set; } = new List<EstatusPedido>();
        public List<GiroComercial> GirosComerciales { get; set; } = new List<GiroComercial>();
        public List<OpenPayTarjetas> MisTarjetas { get; set; } = new List<OpenPayTarjetas>();
    }

    /// <summary>
    /// ID is an int, but id_cliente and id_tarjeta are strings, so these keys cannot be compared
    /// directly with numeric ids elsewhere.
    /// </summary>
    public class OpenPayTarjetas
    {
        public int ID { get; set; }
        public string id_cliente { get; set; }
        public string id_tarjeta { get; set; }
        public bool favorita { get; set; }
        public string numero { get; set; }
        public string tipo { get; set; }
        public string nombreBanco { get; set; }
        public string codigoBanco { get; set; }
    }

    public class ClientesDirecciones
    {
        public int id_cliente { get; set; }
        /// <summary>
        /// This is a long while id_cliente is an int.
        /// </summary>
        public long id_direccion { get; set; }
        public string nombre { get; set; }
        public bool favorita { get; set; }
        /// <summary>
        /// Nullable, so an address can exist with no zone assigned.
        /// </summary>
        public int? id_zona_urbana { get; set; }
    }

    public class Sesion
    {
        public Guid Token { get; set; }
        public DateTime InicioSesion { get; set; }
        public string SocketConnection { get; set; }
        
        /// <summary>
        /// Starts as an empty string instead of null, so string calls on a new Sesion do not fail
        /// unless something assigns null to it.
        /// </summary>
        public string Correo { get; set; } = "";
        public UserType TipoUsuario { get; set; }
    }
}
