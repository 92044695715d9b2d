// Stand-in for the Velnobex backend (not the real server): Apple accounts, phone prefixes and the phone codes (6 digits, kept
// with the other verification codes of Store.Registro so that ValidarCodigo checks them).
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class PrefijoTelefonico
    {
        public int ID { get; set; }
        public string prefijo { get; set; }
        public string pais { get; set; }
        public string url { get; set; }
        public int secuencia { get; set; }
        public int? minimo { get; set; }
        public int? maximo { get; set; }
    }

    public partial class Store
    {
        public Dictionary<string, int> CuentasApple { get; } = new();      // Apple user id → id_usuario
        public List<PrefijoTelefonico> Prefijos { get; } = new()
        {
            new() { ID = 1, prefijo = "+52", pais = "México", url = "images/banderas/mx.png", secuencia = 1, minimo = 10, maximo = 10 },
            new() { ID = 2, prefijo = "+1", pais = "Estados Unidos", url = "images/banderas/us.png", secuencia = 2, minimo = 10, maximo = 10 },
        };
        public int SegundosEsperaCodigo { get; set; } = 60;             // before another phone code may be asked for

        public Cuenta CuentaApple(string appleId, Guid idSocio)
        {
            lock (Sync)
                return appleId != null && CuentasApple.TryGetValue(appleId, out var id)
                    ? Cuentas.FirstOrDefault(x => x.id_usuario == id && (idSocio == Guid.Empty || x.id_socio == idSocio)) : null;
        }

        // A 6-digit code for the phone of the e-mail's owner (replacing any earlier code of that e-mail).
        public CodigoVerificacion GenerarCodigoTelefono(string correo, string celular)
        {
            lock (Sync)
            {
                Codigos.RemoveAll(x => string.Equals(x.correo, correo, StringComparison.OrdinalIgnoreCase));
                var c = new CodigoVerificacion { correo = correo, celular = celular, codigo = random.Next(100000, 1000000).ToString(), creado = DateTime.UtcNow };
                Codigos.Add(c);
                return c;
            }
        }
    }
}
