// Stand-in for the Velnobex backend (not the real server): the in-memory store every route reads and changes.
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public partial class Store
    {
        public const int TipoUsuarioCliente = 2;    // the userType the client passes to Valida/SesionActiva
        public const int TipoUsuarioInvitado = 4;

        // Lock on Sync when reading or changing the lists below from outside the routes (tests do).
        public readonly object Sync = new();

        public List<Socio> Socios { get; } = new();
        public List<Cuenta> Cuentas { get; } = new();
        public List<SesionServidor> Sesiones { get; } = new();
        public List<LogEntry> Logs { get; } = new();
        public List<PushRecord> Pushes { get; } = new();
        public Dictionary<string, HubConexion> Conexiones { get; } = new();

        int nextLogId = 1;

        public static Store FromSeed(SeedData seed)
        {
            var store = new Store();
            store.Socios.AddRange(seed?.socios ?? new());
            store.Cuentas.AddRange(seed?.cuentas ?? new());
            foreach (var socio in store.Socios)
            {
                foreach (var c in socio.colores) c.id_Socio = socio.id_socio;
                foreach (var s in socio.servicios) s.IdSocio = socio.id_socio;
            }
            foreach (var cuenta in store.Cuentas)
                foreach (var d in cuenta.direcciones) d.id_cliente = cuenta.id_usuario;
            store.CargarHome(seed);
            store.CargarNegocio(seed);
            store.CargarPerfil(seed);
            store.CargarDirecciones(seed);
            store.CargarChat(seed);
            store.CargarTaxi(seed);
            store.CargarFavores(seed);
            store.CargarPromociones(seed);
            store.CargarTarjetas(seed);
            store.CargarPedidos(seed);
            store.CargarCarrito(seed);
            return store;
        }

        // ---- partners ----
        public Socio Socio(Guid idSocio) { lock (Sync) return Socios.FirstOrDefault(s => s.id_socio == idSocio); }

        public List<Socio> SociosPorPaquete(string packageName)
        {
            lock (Sync)
                return Socios.Where(s => string.Equals(s.packageName, packageName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // ---- accounts ----
        // Guid.Empty as partner matches any partner (the client sends it when it has not loaded the partner yet).
        public Cuenta CuentaPorCorreo(string correo, Guid idSocio)
        {
            var c = (correo ?? "").Trim();
            lock (Sync)
                return Cuentas.FirstOrDefault(x => string.Equals(x.correo, c, StringComparison.OrdinalIgnoreCase)
                                                   && (idSocio == Guid.Empty || x.id_socio == idSocio));
        }

        public Cuenta CuentaPorId(int idUsuario) { lock (Sync) return Cuentas.FirstOrDefault(x => x.id_usuario == idUsuario); }

        public Cuenta AgregarCuenta(Cuenta cuenta)
        {
            lock (Sync)
            {
                if (cuenta.id_usuario == 0) cuenta.id_usuario = Cuentas.Count == 0 ? 1 : Cuentas.Max(x => x.id_usuario) + 1;
                foreach (var d in cuenta.direcciones) d.id_cliente = cuenta.id_usuario;
                Cuentas.Add(cuenta);
                return cuenta;
            }
        }

        // ---- sessions ----
        public SesionServidor SesionActiva(Guid token)
        {
            lock (Sync) return Sesiones.FirstOrDefault(s => s.Activa && s.Token == token);
        }

        public List<SesionServidor> SesionesActivas(int idUsuario)
        {
            lock (Sync) return Sesiones.Where(s => s.Activa && s.id_usuario == idUsuario).ToList();
        }

        public SesionServidor AbrirSesion(Cuenta cuenta, Guid idSocio, string socketId)
        {
            var s = new SesionServidor
            {
                Token = Guid.NewGuid(),
                id_usuario = cuenta?.id_usuario,
                Invitado = cuenta == null,
                id_socio = cuenta?.id_socio ?? idSocio,
                Correo = cuenta?.correo ?? "",
                InicioSesion = DateTime.UtcNow,
                SocketConnection = string.IsNullOrWhiteSpace(socketId) ? null : socketId,
            };
            lock (Sync) Sesiones.Add(s);
            return s;
        }

        public void CerrarSesion(SesionServidor s, string motivo)
        {
            lock (Sync)
            {
                if (!s.Activa) return;
                s.Activa = false;
                s.Fin = DateTime.UtcNow;
                s.MotivoFin = motivo;
            }
        }

        // ---- logs ----
        public LogEntry AgregarLog(Log log, string raw, SesionServidor sesion)
        {
            lock (Sync)
            {
                var e = new LogEntry { ID = nextLogId++, Recibido = DateTime.UtcNow, Log = log, Raw = raw, Token = sesion?.Token, id_usuario_sesion = sesion?.id_usuario };
                Logs.Add(e);
                return e;
            }
        }

        // ---- what the client receives ----
        public static Sesion ToWire(SesionServidor s) => new()
        {
            Token = s.Token,
            InicioSesion = s.InicioSesion,
            SocketConnection = s.SocketConnection,
            Correo = s.Correo,
            TipoUsuario = s.Invitado ? TipoUsuarioInvitado : TipoUsuarioCliente,
        };

        public Cliente ToCliente(Cuenta c)
        {
            lock (Sync)
                return new Cliente
                {
                    id_usuario = c.id_usuario,
                    foto = c.foto,
                    registroManual = c.registroManual,
                    id_tipo_registro = c.id_tipo_registro,
                    openpayId = c.openpayId,
                    id_customer_conekta = c.id_customer_conekta,
                    fechaNacimiento = c.fechaNacimiento,
                    status = c.status,
                    totalVelnobexPuntos = c.totalVelnobexPuntos,
                    codigoVelnobex = c.codigoVelnobex,
                    Direcciones = c.direcciones.ToList(),
                    Usuario = new Usuario
                    {
                        ID = c.id_usuario,
                        nombre = c.nombre,
                        apellidos = c.apellidos,
                        correo = c.correo,
                        contraseña = c.contraseña,
                        celular = c.celular,
                        registroManual = c.registroManual,
                    },
                };
        }

        public static Cliente ClienteInvitado() => new()
        {
            id_usuario = 0,
            registroManual = false,
            status = 1,
            Usuario = new Usuario { ID = 0, nombre = "Invitado", apellidos = "", correo = "", celular = "" },
        };

        public LogInCliente LogInDe(Cuenta c, SesionServidor s)
        {
            var socio = Socio(c.id_socio);
            lock (Sync)
                return new LogInCliente
                {
                    MiSesion = ToWire(s),
                    MiUsuario = ToCliente(c),
                    MetodosPago = socio?.metodosPago.Where(m => m.active).ToList() ?? new(),
                    DireccionesCliente = c.direcciones.Select(d => new ClientesDirecciones
                    {
                        id_cliente = c.id_usuario, id_direccion = d.ID, nombre = d.nombre, favorita = d.favorita, id_zona_urbana = d.id_zona_urbana,
                    }).ToList(),
                    EstatusPedidos = socio?.estatusPedidos.ToList() ?? new(),
                    GirosComerciales = socio?.girosComerciales.ToList() ?? new(),
                    MisTarjetas = c.tarjetasOpenPay.ToList(),
                    Anuncio = c.anuncio,
                };
        }
    }
}
