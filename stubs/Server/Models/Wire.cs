// Stand-in for the Velnobex backend (not the real server): the shapes the client reads and sends, named as the client declares them.
using Newtonsoft.Json;

namespace Velnobex.Backend.Models
{
    public class Envelope
    {
        [JsonProperty("result")] public object Result { get; set; }
        [JsonProperty("statusCode")] public int StatusCode { get; set; }
        [JsonProperty("log")] public string Log { get; set; }
        [JsonProperty("tipoPromo")] public int TipoPromo { get; set; }
    }

    public class ApplicationInfo
    {
        public Guid id_socio { get; set; }
        public string appleId { get; set; }
        public string nombre { get; set; }
        public string packageName { get; set; }
    }

    public class ColoresAplicacion
    {
        public int ID { get; set; }
        public Guid id_Socio { get; set; }
        public int id_tipo_aplicacion { get; set; }
        public string color { get; set; }
        public int secuencia { get; set; }
        public byte id_tipo_color_app { get; set; }
    }

    public class ServicioServicios
    {
        public Guid IdSocio { get; set; }
        public int idTipoServicio { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }

    public class ConfiguracionesApp
    {
        public Guid idConfiguracion { get; set; }
        public Guid ID { get; set; }
        public List<ColoresAplicacion> listaColores { get; set; }
        public List<ServicioServicios> listaServicios { get; set; }
    }

    public class MetodoPago
    {
        public byte ID { get; set; }
        public string nombre { get; set; }
        public bool active { get; set; }
        public decimal montoMinimo { get; set; }
        public decimal montoMaximo { get; set; }
    }

    public class GiroComercial
    {
        public int ID { get; set; }
        public string giro { get; set; }
        public string colorItem { get; set; }
        public string iconUrl { get; set; }
    }

    public class EstatusPedido
    {
        public int ID { get; set; }
        public string estatus { get; set; }
        public string descripcion { get; set; }
    }

    public class Direccion
    {
        public int ID { get; set; }
        public int id_cliente { get; set; }
        public string nombre { get; set; }
        public string calle { get; set; }
        public string numeroExterior { get; set; }
        public string numeroInterior { get; set; }
        public string colonia { get; set; }
        public string ciudad { get; set; }
        public string estado { get; set; }
        public int codigoPostal { get; set; }
        public string CP { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public string referencia { get; set; }
        public string direccion { get; set; }
        public bool favorita { get; set; }
        public int? id_zona_urbana { get; set; }
        public string pais { get; set; }
    }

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
        public long id_direccion { get; set; }
        public string nombre { get; set; }
        public bool favorita { get; set; }
        public int? id_zona_urbana { get; set; }
    }

    public class Usuario
    {
        public int ID { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string celular { get; set; }
        public bool registroManual { get; set; }
    }

    public class Cliente
    {
        public int id_usuario { get; set; }
        public string foto { get; set; }
        public bool registroManual { get; set; }
        public int id_tipo_registro { get; set; }
        public string openpayId { get; set; }
        public string id_customer_conekta { get; set; }
        public DateTime fechaNacimiento { get; set; }
        public int status { get; set; }
        public int totalVelnobexPuntos { get; set; }
        public string codigoVelnobex { get; set; }
        public List<Direccion> Direcciones { get; set; } = new();
        public List<object> Tarjetas { get; set; } = new();
        public Usuario Usuario { get; set; }
    }

    public class Sesion
    {
        public Guid Token { get; set; }
        public DateTime InicioSesion { get; set; }
        public string SocketConnection { get; set; }
        public string Correo { get; set; }
        public int TipoUsuario { get; set; }
    }

    public class LogInCliente
    {
        public Sesion MiSesion { get; set; }
        public Cliente MiUsuario { get; set; }
        public List<object> MisChats { get; set; } = new();
        public object Anuncio { get; set; }
        public List<MetodoPago> MetodosPago { get; set; } = new();
        public List<ClientesDirecciones> DireccionesCliente { get; set; } = new();
        public List<object> Sucursales { get; set; } = new();
        public List<object> Combos { get; set; } = new();
        public List<object> Combos2 { get; set; } = new();
        public List<object> Descuentos { get; set; } = new();
        public List<EstatusPedido> EstatusPedidos { get; set; } = new();
        public List<GiroComercial> GirosComerciales { get; set; } = new();
        public List<OpenPayTarjetas> MisTarjetas { get; set; } = new();
    }

    public class LogInInvitado
    {
        public Sesion MiSesion { get; set; }
        public Cliente MiUsuario { get; set; }
    }

    public class ClienteInfoRegistro
    {
        public bool registroManual { get; set; }
        public int id_tipo_registro { get; set; }
    }

    // Request bodies. Enums the client sends (AccountType, OS) are read as text: a number or a name.
    public class LogInParametros
    {
        public Guid idSocio { get; set; }
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string latitud { get; set; }
        public string longitud { get; set; }
        public string socketId { get; set; }
        public string tokenDispositivo { get; set; }
        public string AccountType { get; set; }
        public string OS { get; set; }
        public string version { get; set; }
    }

    public class UsuarioLogOut
    {
        public Guid id_socio { get; set; }
        public string correo { get; set; }
        public string contraseña { get; set; }
    }

    public class LoginInvitadoParametros
    {
        public string socketId { get; set; }
        public string OS { get; set; }
    }

    public class LogInInfoCliente
    {
        public Guid token { get; set; }
        public string socketId { get; set; }
        public string latitud { get; set; }
        public string longitud { get; set; }
    }

    public class ConfiguracionCuentaCliente
    {
        public int id_usuario { get; set; }
        public string contraseña { get; set; }
        public DateTime fechaNacimiento { get; set; }
        public string foto { get; set; }
        public string celular { get; set; }
    }

    public class Log
    {
        public int _ID { get; set; }
        public string error { get; set; }
        public string nombreClase { get; set; }
        public string nombreMetodo { get; set; }
        public int id_usuario { get; set; }
        public DateTime fechaHoraLogin { get; set; }
        public string versionApp { get; set; }
        public string os_name { get; set; }
        public string os_version_number { get; set; }
        public string app_name { get; set; }
        public string app_package { get; set; }
        public string app_version_name { get; set; }
        public string app_version_code { get; set; }
        public string device_name { get; set; }
        public string device_model { get; set; }
    }
}
