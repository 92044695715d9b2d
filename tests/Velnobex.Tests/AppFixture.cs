using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;

namespace Velnobex.Tests
{
    // One server stand-in (in-process, free loopback port) and one data folder for the whole run; the app's
    // static state (hub connection, LiteDB file) lives as long as the process, as on a phone.
    public sealed class AppFixture : IDisposable
    {
        public WebApplication Server { get; }
        public Store Store { get; }
        public string Url { get; }

        public AppFixture()
        {
            var data = Path.Combine(Path.GetTempPath(), "velnobex-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("VELNOBEX_DATA", data);
            Server = StubServer.Create("http://127.0.0.1:0");
            Server.StartAsync().GetAwaiter().GetResult();
            Url = StubServer.BoundUrl(Server);
            Store = StubServer.StoreOf(Server);
            Environment.SetEnvironmentVariable("VELNOBEX_API_URL", Url);
            Velnobex.Platform.Phone.Init();
            UiLoop.Start();
        }

        // Creates the App as the host does and sends start, then waits until the app is idle.
        public App Start()
        {
            var app = UiLoop.RunAsync(() =>
            {
                var created = new App();
                created.SendStart();
                return created;
            }).GetAwaiter().GetResult();
            Idle();
            return app;
        }

        public void Idle() => Assert.True(UiLoop.WaitIdle(TimeSpan.FromSeconds(30)), "the app did not become idle");

        public void On(Action action)
        {
            UiLoop.RunAsync(action).GetAwaiter().GetResult();
            Idle();
        }

        public T On<T>(Func<T> func) => UiLoop.RunAsync(func).GetAwaiter().GetResult();

        // The page the user sees: the top popup, else the top modal page, else the current page of the navigation pages.
        public Page Shown() => On(() =>
        {
            Page page = PopupNavigation.Instance.PopupStack.LastOrDefault();
            page ??= Application.Current.MainPage?.Navigation.ModalStack.LastOrDefault();
            page ??= Application.Current.MainPage;
            while (page is NavigationPage navigation && navigation.CurrentPage != null)
                page = navigation.CurrentPage;
            return page;
        });

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
