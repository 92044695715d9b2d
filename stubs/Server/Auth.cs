// Stand-in for the Velnobex backend (not the real server): finds the caller's session from the `token` header the client sends after login.
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public static class Auth
    {
        public const string Header = "token";

        public static Guid? TokenOf(HttpContext ctx)
        {
            var v = ctx.Request.Headers[Header].FirstOrDefault();
            return Guid.TryParse(v?.Trim(), out var t) ? t : null;
        }

        // The active session named by the header, or null.
        public static SesionServidor SesionOf(HttpContext ctx, Store store)
        {
            var t = TokenOf(ctx);
            return t == null ? null : store.SesionActiva(t.Value);
        }

        // The customer's account of that session, or null (none, or a guest's).
        public static Cuenta CuentaOf(HttpContext ctx, Store store)
        {
            var s = SesionOf(ctx, store);
            return s?.id_usuario == null ? null : store.CuentaPorId(s.id_usuario.Value);
        }

        public static IResult NoSession() => Json.HttpError(401, "Tu sesión no es válida o ya terminó, inicia sesión de nuevo.");
    }
}
