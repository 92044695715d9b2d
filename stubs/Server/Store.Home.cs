// Stand-in for the Velnobex backend (not the real server): businesses, service zones, commercial activities and banners
// (seed keys businesses, zones, activities, banners); a business is "nearby" when the point lies within its delivery radius.
using Newtonsoft.Json.Linq;
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class Negocio
    {
        public Guid ID { get; set; }
        public Guid id_socio { get; set; }
        public string sucursal { get; set; }
        public string telefono { get; set; }
        public string direccion { get; set; }
        public string calle { get; set; }                  // street fields the app builds a row's address from
        public string noExt { get; set; }
        public string colonia { get; set; }
        public string municipio { get; set; }
        public string estado { get; set; }
        public string foto { get; set; }
        public string codigoVinculacion { get; set; }
        public int id_actividad_comercial { get; set; }
        public int id_giroComercial { get; set; }
        public int id_zona_urbana { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public decimal radioEntrega { get; set; }          // km
        public int calificacion { get; set; }
        public bool menuDigital { get; set; }
        public string tiempoPreparacion { get; set; }
        public TimeSpan horaInicio { get; set; } = TimeSpan.Zero;
        public TimeSpan horaFin { get; set; } = new(23, 59, 59);
        public List<JObject> productos { get; set; } = new();
        public List<JObject> categorias { get; set; } = new();
    }

    public class Zona
    {
        public int idZona { get; set; }
        public Guid id_socio { get; set; }
        public string zona { get; set; }
        public Guid idSucursal { get; set; }     // the business that charges the zone's payments (Conekta)
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public decimal radioKm { get; set; }
        public TimeSpan horaInicio { get; set; } = TimeSpan.Zero;      // delivery hours of the zone
        public TimeSpan horaFin { get; set; } = new(23, 59, 59);
    }

    public class Actividad
    {
        public int ID { get; set; }
        public Guid id_socio { get; set; }
        public string actividad { get; set; }
    }

    public class Banner
    {
        public long ID { get; set; }
        public Guid id_socio { get; set; }
        public string foto { get; set; }
        public bool activa { get; set; } = true;
        public bool informativo { get; set; }     // shown on Home only when no business banner applies
        public int id_tipo_publicidad { get; set; }
        public int? id_actividad_comercial { get; set; }
        public Guid? id_sucursal { get; set; }
        public int? id_producto { get; set; }
        public string codigoCortoCombo { get; set; }
        public string codigoCupon { get; set; }
    }

    public partial class Store
    {
        public List<Negocio> Negocios { get; } = new();
        public List<Zona> Zonas { get; } = new();
        public List<Actividad> Actividades { get; } = new();
        public List<Banner> Banners { get; } = new();
        public List<string> Busquedas { get; } = new();      // texts of the searches received (Search/V4), in order

        void CargarHome(SeedData seed)
        {
            Negocios.AddRange(seed?.businesses ?? new());
            Zonas.AddRange(seed?.zones ?? new());
            Actividades.AddRange(seed?.activities ?? new());
            Banners.AddRange(seed?.banners ?? new());
        }

        public static double DistanciaKm(double lat1, double lng1, double lat2, double lng2)
        {
            const double r = 6371.0;
            double rad(double g) => g * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lng2 - lng1) / 2), 2);
            return Math.Round(2 * r * Math.Asin(Math.Sqrt(a)), 2);
        }

        public static double DistanciaKm(Negocio n, double lat, double lng) => DistanciaKm((double)n.latitud, (double)n.longitud, lat, lng);

        // The partner's businesses that deliver to (lat, lng), nearest first.
        public List<Negocio> NegociosCercanos(Guid idSocio, double lat, double lng, int? idActividad = null)
        {
            lock (Sync)
                return Negocios.Where(n => n.id_socio == idSocio && (idActividad == null || n.id_actividad_comercial == idActividad)
                                           && DistanciaKm(n, lat, lng) <= (double)n.radioEntrega)
                    .OrderBy(n => DistanciaKm(n, lat, lng)).ToList();
        }

        public Zona ZonaDe(Guid idSocio, double lat, double lng)
        {
            lock (Sync)
                return Zonas.Where(z => z.id_socio == idSocio && DistanciaKm((double)z.latitud, (double)z.longitud, lat, lng) <= (double)z.radioKm)
                    .OrderBy(z => DistanciaKm((double)z.latitud, (double)z.longitud, lat, lng)).FirstOrDefault();
        }

        public Negocio Negocio(Guid id) { lock (Sync) return Negocios.FirstOrDefault(n => n.ID == id); }

        public static bool Abierto(Negocio n, DateTime ahora) => ahora.TimeOfDay >= n.horaInicio && ahora.TimeOfDay <= n.horaFin;
    }
}

namespace Velnobex.Backend.Models
{
    public partial class SeedData
    {
        public List<Negocio> businesses { get; set; } = new();
        public List<Zona> zones { get; set; } = new();
        public List<Actividad> activities { get; set; } = new();
        public List<Banner> banners { get; set; } = new();
    }
}
