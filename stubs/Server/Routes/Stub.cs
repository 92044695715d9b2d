// Stand-in for the Velnobex backend (not the real server): /stub/… routes for looking at the store (and, in later rounds, acting for other parties).
namespace Velnobex.Backend.Routes
{
    public static class StubRoutes
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/stub/logs", (Store store) => { lock (store.Sync) return Json.Bare(store.Logs.ToList()); });

            app.MapGet("/stub/pushes", (Store store) => { lock (store.Sync) return Json.Bare(store.Pushes.ToList()); });

            app.MapGet("/stub/state", (Store store) =>
            {
                lock (store.Sync)
                    return Json.Bare(new
                    {
                        store.Socios,
                        store.Cuentas,
                        store.Sesiones,
                        Conexiones = store.Conexiones.Values.ToList(),
                        store.Pushes,
                        Logs = store.Logs.Count,
                    });
            });
        }
    }
}
