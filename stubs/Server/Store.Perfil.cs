// Stand-in for the Velnobex backend (not the real server): the partner's links (1 social networks, 2 legal documents), its
// support contacts (by zone or partner-wide) and the support URLs (seed key "perfil"); accounts whose deletion was requested; uploaded profile photos; reward gifts and points movements.
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class SocioLink
    {
        public Guid id_socio { get; set; }
        public byte tipo { get; set; }
        public byte id_link { get; set; }
        public string link { get; set; }
        public string descripcion { get; set; }
        public string imgLink { get; set; }
    }

    public class ContactoSoporte
    {
        public Guid id_socio { get; set; }
        public int? id_zona_urbana { get; set; }        // null: for the whole partner
        public byte id_SoporteTipoContacto { get; set; } // 1 phone, 2 WhatsApp
        public string descripcion { get; set; }
        public string prefijo { get; set; }
        public string numero { get; set; }
    }

    public class UrlSoporte
    {
        public int id { get; set; }
        public string contacto { get; set; }
        public string descripcion { get; set; }
        public string urlWeb { get; set; }
        public string urlFacebook { get; set; }
        public string urlInstagram { get; set; }
        public string urlTikTok { get; set; }
    }

    public class Premio
    {
        public int ID { get; set; }
        public Guid id_socio { get; set; }
        public string nombre { get; set; }
        public string descripción { get; set; }
        public int valorVelnobexPuntos { get; set; }
        public string urlPortada { get; set; }
        public string urlProducto { get; set; }
        public int stock { get; set; }
        public bool activo { get; set; } = true;
    }

    // A movement of a customer's reward points (earned > 0, spent on a gift < 0).
    public class MovimientoPuntos
    {
        public int id_usuario { get; set; }
        public DateTime fecha { get; set; }
        public int valor { get; set; }
        public int? id_premio { get; set; }
    }

    public class PerfilSeed
    {
        public List<Premio> premios { get; set; } = new();
        public List<SocioLink> links { get; set; } = new();
        public List<ContactoSoporte> contactos { get; set; } = new();
        public UrlSoporte soporte { get; set; }
    }


    public partial class Store
    {
        public List<SocioLink> Links { get; } = new();
        public List<ContactoSoporte> ContactosSoporte { get; } = new();
        public UrlSoporte Soporte { get; set; }
        public Dictionary<int, DateTime> Bajas { get; } = new();   // id_usuario → when the account will be deleted (status 2)
        public int DiasParaEliminar { get; set; } = 30;
        public Dictionary<string, byte[]> Fotos { get; } = new();   // uploaded profile photos by relative path
        public List<Premio> Premios { get; } = new();
        public List<MovimientoPuntos> MovimientosPuntos { get; } = new();

        // Adds points to (or takes them from) a customer's balance, keeping the movement.
        public void MoverPuntos(Cuenta cuenta, int valor, int? idPremio = null)
        {
            lock (Sync)
            {
                cuenta.totalVelnobexPuntos += valor;
                MovimientosPuntos.Add(new MovimientoPuntos { id_usuario = cuenta.id_usuario, fecha = DateTime.UtcNow, valor = valor, id_premio = idPremio });
            }
        }

        void CargarPerfil(SeedData seed)
        {
            Links.AddRange(seed?.perfil?.links ?? new());
            ContactosSoporte.AddRange(seed?.perfil?.contactos ?? new());
            Soporte = seed?.perfil?.soporte;
            Premios.AddRange(seed?.perfil?.premios ?? new());
        }

        // The partner's support contacts for (lat, lng): those of the zones that hold the point, else the partner-wide ones.
        public List<ContactoSoporte> ContactosEn(Guid idSocio, double lat, double lng)
        {
            lock (Sync)
            {
                var zonas = Zonas.Where(z => z.id_socio == idSocio && DistanciaKm((double)z.latitud, (double)z.longitud, lat, lng) <= (double)z.radioKm).Select(z => z.idZona).ToList();
                var deZona = ContactosSoporte.Where(c => c.id_socio == idSocio && c.id_zona_urbana != null && zonas.Contains(c.id_zona_urbana.Value)).ToList();
                return deZona.Count > 0 ? deZona : ContactosSoporte.Where(c => c.id_socio == idSocio && c.id_zona_urbana == null).ToList();
            }
        }
    }
}

namespace Velnobex.Backend.Models
{
    public partial class SeedData
    {
        public Velnobex.Backend.PerfilSeed perfil { get; set; }
    }
}
