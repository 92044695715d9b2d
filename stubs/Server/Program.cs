// Stand-in for the Velnobex backend (not the real server): entry points (dotnet run, or in-process from tests).
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Velnobex.Backend.Routes;

// Namespace Velnobex.Backend (not Velnobex.StubServer): code inside namespace Velnobex.* would otherwise resolve the simple
// name `StubServer` to the namespace instead of this class.
namespace Velnobex.Backend
{
    public static class StubServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        // Builds the server listening on url ("http://127.0.0.1:0" picks a free port); the store is seeded from seedPath
        // (default: seed.json beside the assembly). Call StartAsync, then BoundUrl(app) for the address.
        public static WebApplication Create(string url, string seedPath = null) => Create(url, Store.FromSeed(Seed.Load(seedPath)));

        public static WebApplication Create(string url, Store store)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = new[] { "--hostBuilder:reloadConfigOnChange=false" },   // no file watchers: tests start many servers
                ContentRootPath = AppContext.BaseDirectory,
                EnvironmentName = "Production",
            });
            builder.WebHost.UseUrls((url ?? DefaultUrl).TrimEnd('/'));
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton<HubPush>();
            builder.Services.AddSignalR();

            var app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                try { await next(); }
                catch (Exception ex) when (!ctx.Response.HasStarted)
                {
                    ctx.Response.Clear();
                    await Json.HttpError(500, "Error del servidor: " + ex.Message).ExecuteAsync(ctx);
                }
            });
            app.MapHub<ToogleHub>("/ToogleHub");
            Informacion.Map(app);
            Usuarios.Map(app);
            Core.Map(app);
            Social.Map(app);
            Telefono.Map(app);
            Registro.Map(app);
            Home.Map(app);
            Productos.Map(app);
            Perfil.Map(app);
            Direcciones.Map(app);
            CarritoRoutes.Map(app);
            PedidosRoutes.Map(app);
            TarjetasRoutes.Map(app);
            PromocionesRoutes.Map(app);
            FavoresRoutes.Map(app);
            TaxiRoutes.Map(app);
            ChatRoutes.Map(app);
            StubRoutes.Map(app);
            return app;
        }

        public static string BoundUrl(WebApplication app)
        {
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses;
            return (addresses?.FirstOrDefault() ?? app.Urls.FirstOrDefault())?.TrimEnd('/');
        }

        public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

        public static HubPush PushOf(WebApplication app) => app.Services.GetRequiredService<HubPush>();
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var url = Environment.GetEnvironmentVariable("VELNOBEX_API_URL");
            var seed = Environment.GetEnvironmentVariable("VELNOBEX_SEED");
            var app = StubServer.Create(string.IsNullOrWhiteSpace(url) ? StubServer.DefaultUrl : url, string.IsNullOrWhiteSpace(seed) ? null : seed);
            await app.StartAsync();
            Console.WriteLine($"Velnobex stand-in server listening on {StubServer.BoundUrl(app)}");
            await app.WaitForShutdownAsync();
        }
    }
}
