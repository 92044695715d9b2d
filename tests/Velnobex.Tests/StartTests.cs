using System.Linq;
using Velnobex.Clases;
using Velnobex.Views;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// Shares the "app" collection fixture with the taxi tests, so they run one at a time against
    /// one app and one server store.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture fixture) => app = fixture;

        // Started with nobody logged in, the app shows LoginPage and loads its partner from the server.
        [Fact]
        public void Start_with_nobody_logged_in_shows_login_with_the_partner_from_the_server()
        {
            app.Start();

            app.Shows<LoginPage>();
            Assert.Equal(app.Store.Socios.Single().id_socio, AppEnvironment.IdSocio);
        }
    }
}
