// The phone's part of the Velnobex client: sets up the stand-in platform, creates the App as the platform does,
// sends start, runs the main-thread loop and prints each page shown (type and title) until stopped (Ctrl+C,
// or after VELNOBEX_HOST_SECONDS seconds when that setting is given).
using System;
using System.Linq;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;

class Program
{
    static int Main()
    {
        Velnobex.Platform.Phone.Init();
        UiLoop.Start();
        UiLoop.RunAsync(() =>
        {
            var app = new Velnobex.App();
            app.SendStart();
        }).Wait();

        using var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };
        if (int.TryParse(Environment.GetEnvironmentVariable("VELNOBEX_HOST_SECONDS"), out int seconds))
            stop.CancelAfter(TimeSpan.FromSeconds(seconds));

        string last = null;
        while (!stop.IsCancellationRequested)
        {
            string shown = UiLoop.RunAsync(Describe).Result;
            if (shown != last)
                Console.WriteLine(shown);
            last = shown;
            foreach (var error in UiLoop.Errors)
                Console.Error.WriteLine(error);
            UiLoop.ClearErrors();
            stop.Token.WaitHandle.WaitOne(200);
        }
        return 0;
    }

    // The page on top: the last popup, else the last modal page, else the current page of the navigation pages.
    static string Describe()
    {
        Page page = PopupNavigation.Instance.PopupStack.LastOrDefault();
        page ??= Application.Current.MainPage?.Navigation.ModalStack.LastOrDefault();
        page ??= Application.Current.MainPage;
        while (page is NavigationPage navigation && navigation.CurrentPage != null)
            page = navigation.CurrentPage;
        return page == null ? "(no page)" : $"{page.GetType().FullName} \"{page.Title}\"";
    }
}
