// Stand-in for the Velnobex backend (not the real server): customers' shipping addresses, the zones' coverage polygons and the places the Google stand-in knows (seed key "places").
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public partial class Store
    {
        // The places the Google stand-in (Places autocomplete/details, geocoding) knows.
        public List<Lugar> Lugares { get; } = new();

        void CargarDirecciones(SeedData seed) => Lugares.AddRange(seed?.places ?? new());

        // Places whose name or address contains every word of the text (accents and case ignored).
        public List<Lugar> LugaresPorTexto(string texto)
        {
            var palabras = Normal(texto).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (Sync)
                return palabras.Length == 0 ? new() : Lugares.Where(l => palabras.All(p => Normal(l.nombre + " " + l.direccion).Contains(p))).ToList();
        }

        static string Normal(string s) =>
            new string((s ?? "").Normalize(System.Text.NormalizationForm.FormD)
                .Where(c => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                .Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ').ToArray());
        // A zone's coverage as a closed polygon of n points on its circle (the seed gives centre and radius).
        public static List<object> Poligono(Zona z, int n = 24)
        {
            var puntos = new List<object>();
            for (int i = 0; i <= n; i++)
            {
                var a = 2 * Math.PI * (i % n) / n;
                var dLat = (double)z.radioKm / 111.32 * Math.Cos(a);
                var dLng = (double)z.radioKm / (111.32 * Math.Cos((double)z.latitud * Math.PI / 180)) * Math.Sin(a);
                puntos.Add(new { latitud = (double)z.latitud + dLat, longitud = (double)z.longitud + dLng });
            }
            return puntos;
        }

        // Stores a new address of the customer (zone from its point); null when the point is outside every zone.
        public Direccion AgregarDireccion(Cuenta cuenta, Direccion d)
        {
            var zona = ZonaDe(cuenta.id_socio, (double)d.latitud, (double)d.longitud);
            if (zona == null) return null;
            lock (Sync)
            {
                d.ID = Cuentas.SelectMany(c => c.direcciones).Select(x => x.ID).DefaultIfEmpty(0).Max() + 1;
                d.id_cliente = cuenta.id_usuario;
                d.id_zona_urbana = zona.idZona;
                cuenta.direcciones.Add(d);
                return d;
            }
        }
    }
}

namespace Velnobex.Backend.Models
{
    public class Lugar
    {
        public string place_id { get; set; }
        public string nombre { get; set; }
        public string direccion { get; set; }
        public double latitud { get; set; }
        public double longitud { get; set; }
    }

    public partial class SeedData
    {
        public List<Lugar> places { get; set; } = new();
    }
}
