// Stand-in for the Velnobex backend (not the real server): what the in-memory store keeps (seeded from seed.json, then changed by the routes).
using Newtonsoft.Json.Linq;

namespace Velnobex.Backend.Models
{
    public class VersionApp
    {
        public int os { get; set; }              // 1 Android, 2 iOS (as the client sends it)
        public string sistema { get; set; }
        public string ultima { get; set; }       // latest published version
        public string minima { get; set; }       // oldest version still accepted
    }

    public class Socio
    {
        public Guid id_socio { get; set; }
        public string nombre { get; set; }
        public string correo { get; set; }    // the support e-mail (InformacionSocio)
        public string packageName { get; set; }
        public string appleId { get; set; }
        public bool deliveryActiva { get; set; } = true;
        public Guid idConfiguracion { get; set; }
        public List<VersionApp> versiones { get; set; } = new();
        public List<ColoresAplicacion> colores { get; set; } = new();
        public List<ServicioServicios> servicios { get; set; } = new();
        public List<MetodoPago> metodosPago { get; set; } = new();
        public List<GiroComercial> girosComerciales { get; set; } = new();
        public List<EstatusPedido> estatusPedidos { get; set; } = new();
    }

    // A customer account. id_tipo_registro: 0 Velnobex (e-mail + password), 1 Apple, 2 Google, 3 Facebook.
    public class Cuenta
    {
        public int id_usuario { get; set; }
        public Guid id_socio { get; set; }
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string celular { get; set; }
        public int id_tipo_registro { get; set; }
        public bool registroManual { get; set; } = true;
        public bool activada { get; set; } = true;     // false: login answers inner 23
        public bool habilitada { get; set; } = true;   // false: disabled by the partner
        public int status { get; set; } = 1;           // 1 active, 2 deletion requested
        public string foto { get; set; }
        public DateTime fechaNacimiento { get; set; }
        public int totalVelnobexPuntos { get; set; }
        public string codigoVelnobex { get; set; }
        public string openpayId { get; set; }
        public string id_customer_conekta { get; set; }
        public string tokenDispositivo { get; set; }
        public List<Direccion> direcciones { get; set; } = new();
        public List<OpenPayTarjetas> tarjetasOpenPay { get; set; } = new();
        public JObject anuncio { get; set; }  // an announcement of the partner for this client, sent at each login (Anuncio)
    }

    public class SesionServidor
    {
        public Guid Token { get; set; }
        public int? id_usuario { get; set; }           // null for a guest
        public bool Invitado { get; set; }
        public Guid id_socio { get; set; }
        public string Correo { get; set; }
        public DateTime InicioSesion { get; set; }
        public string SocketConnection { get; set; }
        public string TokenDispositivo { get; set; }
        public string OS { get; set; }
        public string AccountType { get; set; }
        public string Version { get; set; }
        public string Latitud { get; set; }
        public string Longitud { get; set; }
        public DateTime? UltimoPing { get; set; }
        public int Pings { get; set; }
        public bool Activa { get; set; } = true;
        public DateTime? Fin { get; set; }
        public string MotivoFin { get; set; }
    }

    public class LogEntry
    {
        public int ID { get; set; }
        public DateTime Recibido { get; set; }
        public Guid? Token { get; set; }
        public int? id_usuario_sesion { get; set; }
        public Log Log { get; set; }
        public string Raw { get; set; }
    }

    public class PushRecord
    {
        public DateTime Fecha { get; set; }
        public string ConnectionId { get; set; }
        public Guid? Token { get; set; }
        public int? id_usuario { get; set; }
        public string Metodo { get; set; }
        public JArray Args { get; set; }
    }

    public class HubConexion
    {
        public string ConnectionId { get; set; }
        public DateTime Conectado { get; set; }
        public DateTime? Desconectado { get; set; }
        public DateTime? UltimoPing { get; set; }
        public Guid? Token { get; set; }
    }

    public partial class SeedData
    {
        public List<Socio> socios { get; set; } = new();
        public List<Cuenta> cuentas { get; set; } = new();
    }
}
