// Stand-in for the Velnobex backend (not the real server): sign-up, referral codes and verification codes (activation, password recovery).
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    // A verification code sent to an e-mail's owner (by SMS to `celular` when given). Validated by ValidarCodigo, used up by
    // ActivarCuenta or ActualizarContrasena.
    public class CodigoVerificacion
    {
        public string correo { get; set; }
        public string celular { get; set; }
        public string codigo { get; set; }
        public DateTime creado { get; set; }
        public bool validado { get; set; }
    }

    public class Referido
    {
        public int id_usuario { get; set; }            // the new account
        public int id_usuario_referente { get; set; }  // the account whose codigoVelnobex was given
        public string codigo { get; set; }
        public DateTime fecha { get; set; }
    }

    public partial class Store
    {
        public static readonly TimeSpan VigenciaCodigo = TimeSpan.FromMinutes(15);

        public List<CodigoVerificacion> Codigos { get; } = new();
        public List<Referido> Referidos { get; } = new();
        public string ContactoWhatsApp { get; set; } = "5598765432";   // the partner's support line (CodeSecurityV2 "WhatsApp")

        static readonly Random random = new();

        // The account whose referral code is `codigo` in that partner, or null.
        public Cuenta CuentaPorCodigoReferencia(string codigo, Guid idSocio)
        {
            var c = (codigo ?? "").Trim();
            lock (Sync)
                return c.Length == 0 ? null : Cuentas.FirstOrDefault(x => string.Equals(x.codigoVelnobex, c, StringComparison.OrdinalIgnoreCase)
                                                                       && (idSocio == Guid.Empty || x.id_socio == idSocio));
        }

        public Cuenta CuentaPorCelular(string celular, Guid idSocio)
        {
            lock (Sync)
                return Cuentas.FirstOrDefault(x => x.celular == celular && x.id_socio == idSocio);
        }

        // A new referral code: 6 digits no other account has.
        public string NuevoCodigoReferencia()
        {
            lock (Sync)
            {
                string codigo;
                do codigo = random.Next(100000, 1000000).ToString();
                while (Cuentas.Any(x => x.codigoVelnobex == codigo));
                return codigo;
            }
        }

        // Generates a 5-digit code for the e-mail (replacing any earlier one) and keeps it.
        public CodigoVerificacion GenerarCodigo(string correo, string celular)
        {
            lock (Sync)
            {
                Codigos.RemoveAll(x => string.Equals(x.correo, correo, StringComparison.OrdinalIgnoreCase));
                var c = new CodigoVerificacion { correo = correo, celular = celular, codigo = random.Next(10000, 100000).ToString(), creado = DateTime.UtcNow };
                Codigos.Add(c);
                return c;
            }
        }

        // The live code kept for the e-mail when `codigo` matches it, else null.
        public CodigoVerificacion CodigoVigente(string correo, string codigo)
        {
            lock (Sync)
                return Codigos.FirstOrDefault(x => string.Equals(x.correo, (correo ?? "").Trim(), StringComparison.OrdinalIgnoreCase)
                                                   && x.codigo == (codigo ?? "").Trim() && DateTime.UtcNow - x.creado <= VigenciaCodigo);
        }

        public void UsarCodigo(CodigoVerificacion c) { lock (Sync) Codigos.Remove(c); }
    }
}
