using System;
using System.Collections.Generic;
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

        // Creates the App as the host does and sends start, then waits until the app is idle. Each start is a new
        // launch on a phone with nobody logged in: no saved session, no popups, online, Android; and no session open on
        // the server (a login that finds one would push LogOut to this process's hub connection, into a later test).
        public App Start(Action before = null)
        {
            Idle();
            lock (Store.Sync)
                Store.Sesiones.Clear();
            var app = UiLoop.RunAsync(() =>
            {
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                    PopupNavigation.Instance.RemovePageAsync(popup, false);
                Velnobex.Clases.AppEnvironment.LogInCliente = null;
                Velnobex.Clases.AppEnvironment.MiUsuario = null;
                Velnobex.Clases.AppEnvironment.UserInvitado = false;
                Xamarin.Essentials.Preferences.Clear();
                Xamarin.Essentials.SecureStorage.Remove("pass");
                Xamarin.Essentials.StandIn.Network.Access = Xamarin.Essentials.NetworkAccess.Internet;
                Device.RuntimePlatform = Device.Android;
                Dialogs.Clear();
                Opened.Uris.Clear();
                UiLoop.ClearErrors();
                before?.Invoke();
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
        public Page Shown() => On(Top);

        // Waits (up to 10 s) until the page the user sees is a T, and returns it.
        public T Shows<T>() where T : Page
        {
            UiLoop.WaitUntil(() => Top() is T, TimeSpan.FromSeconds(10));
            Idle();
            return Assert.IsType<T>(Shown());
        }

        static Page Top()
        {
            Page page = PopupNavigation.Instance.PopupStack.LastOrDefault();
            page ??= Application.Current.MainPage?.Navigation.ModalStack.LastOrDefault();
            page ??= Application.Current.MainPage;
            while (page is NavigationPage navigation && navigation.CurrentPage != null)
                page = navigation.CurrentPage;
            return page;
        }

        // A named part of a page: its field (pages that build their UI in C# keep their parts only in fields).
        public static T Part<T>(object page, string name) where T : class
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(page);
            }
            return null;
        }

        // Every element under root, depth first.
        public static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in root.LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        // The user taps a view (its first tap recognizer) or clicks a button.
        public void Tap(View view) => On(() =>
        {
            if (view is Button button)
                button.SendClicked();
            else
                view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        });

        // The message of the alert popup on top (AlertDialog; waits up to 10 s for one), or null.
        public string Alert()
        {
            UiLoop.WaitUntil(() => PopupNavigation.Instance.PopupStack.OfType<Velnobex.Views.Popups.AlertDialog>().Any(), TimeSpan.FromSeconds(10));
            return On(() =>
            {
                var alert = PopupNavigation.Instance.PopupStack.OfType<Velnobex.Views.Popups.AlertDialog>().LastOrDefault();
                return alert == null ? null : Part<Label>(alert, "lblMessage").Text;
            });
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
