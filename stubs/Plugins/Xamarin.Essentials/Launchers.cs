// Stand-in for Xamarin.Essentials 1.6 (not the real package): Map, Launcher, Browser, PhoneDialer, Email, Sms and Share record what they open in Xamarin.Forms.StandIn.Opened.Uris.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Essentials
{
    public enum NavigationMode { None = 0, Default = 1, Bicycling = 2, Driving = 3, Transit = 4, Walking = 5 }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;
    }

    public static class Map
    {
        static Task Open(double latitude, double longitude)
        {
            Opened.Uris.Add(string.Format(CultureInfo.InvariantCulture, "map:{0},{1}", latitude, longitude));
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Location location) => OpenAsync(location, new MapLaunchOptions());

        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            if (options == null) throw new ArgumentNullException(nameof(options));
            return Open(location.Latitude, location.Longitude);
        }

        public static Task OpenAsync(double latitude, double longitude) => Open(latitude, longitude);
        /// <summary>
        /// The options are ignored here, unlike the package, which passes the name and navigation
        /// mode to the map app.
        /// </summary>
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) => Open(latitude, longitude);

        public static Task OpenAsync(Placemark placemark) => OpenAsync(placemark, new MapLaunchOptions());

        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            if (placemark == null) throw new ArgumentNullException(nameof(placemark));
            if (placemark.Location != null) return Open(placemark.Location.Latitude, placemark.Location.Longitude);
            Opened.Uris.Add("map:" + Uri.EscapeDataString(placemark.Text));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        static void Record(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            Opened.Uris.Add(uri);
        }

        /// <summary>
        /// Reports true for any non-blank URI, where the package asks the system whether some app
        /// can handle it.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) { if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri)); return Task.FromResult(true); }
        public static Task<bool> CanOpenAsync(Uri uri) { if (uri == null) throw new ArgumentNullException(nameof(uri)); return Task.FromResult(true); }
        public static Task OpenAsync(string uri) { Record(uri); return Task.CompletedTask; }
        public static Task OpenAsync(Uri uri) { Record(uri?.OriginalString); return Task.CompletedTask; }
        public static Task<bool> TryOpenAsync(string uri) { Record(uri); return Task.FromResult(true); }
        public static Task<bool> TryOpenAsync(Uri uri) { Record(uri?.OriginalString); return Task.FromResult(true); }
    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => Launcher.OpenAsync(uri);
        /// <summary>
        /// The launch mode is ignored in this stub.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Launcher.OpenAsync(uri);
        public static Task OpenAsync(Uri uri) => Launcher.OpenAsync(uri);
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Launcher.OpenAsync(uri);
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Opened.Uris.Add("tel:" + number);
        }
    }

    public enum EmailBodyFormat { PlainText, Html }

    public class EmailMessage
    {
        public EmailMessage() { }
        public EmailMessage(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            To = to?.ToList() ?? new List<string>();
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<string> Cc { get; set; } = new List<string>();
        public List<string> Bcc { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync() => ComposeAsync(new EmailMessage());
        public static Task ComposeAsync(string subject, string body, params string[] to) => ComposeAsync(new EmailMessage(subject, body, to));

        /// <summary>
        /// A null message becomes an empty one, so the recorded URI is only "mailto:". Cc and Bcc
        /// addresses are joined without escaping.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            message ??= new EmailMessage();
            var query = new List<string>();
            if (!string.IsNullOrEmpty(message.Subject)) query.Add("subject=" + Uri.EscapeDataString(message.Subject));
            if (!string.IsNullOrEmpty(message.Body)) query.Add("body=" + Uri.EscapeDataString(message.Body));
            if (message.Cc?.Count > 0) query.Add("cc=" + string.Join(",", message.Cc));
            if (message.Bcc?.Count > 0) query.Add("bcc=" + string.Join(",", message.Bcc));
            Opened.Uris.Add("mailto:" + string.Join(",", message.To ?? new List<string>()) + (query.Count > 0 ? "?" + string.Join("&", query) : ""));
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage() { }
        public SmsMessage(string body, string recipient) { Body = body; if (!string.IsNullOrWhiteSpace(recipient)) Recipients.Add(recipient); }
        public SmsMessage(string body, IEnumerable<string> recipients) { Body = body; if (recipients != null) Recipients.AddRange(recipients); }

        public string Body { get; set; }
        public List<string> Recipients { get; set; } = new List<string>();
    }

    public static class Sms
    {
        public static Task ComposeAsync() => ComposeAsync(null);

        public static Task ComposeAsync(SmsMessage message)
        {
            // A null message gives "sms:" with no recipients and no body.
            var to = message?.Recipients == null ? "" : string.Join(",", message.Recipients);
            Opened.Uris.Add("sms:" + to + (string.IsNullOrEmpty(message?.Body) ? "" : "?body=" + Uri.EscapeDataString(message.Body)));
            return Task.CompletedTask;
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public ShareTextRequest() { }
        public ShareTextRequest(string text) => Text = text;
        public ShareTextRequest(string text, string title) { Text = text; Title = title; }

        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            FileName = Path.GetFileName(fullPath);
        }

        public ShareFile(string fullPath, string contentType) : this(fullPath) => ContentType = contentType;

        public string FullPath { get; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFileRequest() { }
        public ShareFileRequest(string title, ShareFile file) { Title = title; File = file; }
        public ShareFileRequest(ShareFile file) => File = file;

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(string text) => RequestAsync(new ShareTextRequest(text));
        public static Task RequestAsync(string text, string title) => RequestAsync(new ShareTextRequest(text, title));

        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            Opened.Uris.Add("share:" + string.Join(" ", new[] { request.Text, request.Uri }.Where(s => !string.IsNullOrEmpty(s))));
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null) throw new ArgumentNullException(nameof(request));
            Opened.Uris.Add("share:" + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// Kept in a static field of this process, where the package reads and writes the system
        /// clipboard.
        /// </summary>
        static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);
        public static event EventHandler<EventArgs> ClipboardContentChanged;

        public static Task SetTextAsync(string value)
        {
            text = value;
            ClipboardContentChanged?.Invoke(null, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);

        internal static void Reset() => text = null;
    }

    public static class Vibration
    {
        /// <summary>
        /// Every call is a no-op here, where the package vibrates the device.
        /// </summary>
        public static void Vibrate() { }
        public static void Vibrate(double duration) { }
        public static void Vibrate(TimeSpan duration) { }
        public static void Cancel() { }
    }

    public enum HapticFeedbackType { Click, LongPress }

    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click) { }
    }

    public static class Flashlight
    {
        /// <summary>
        /// Both tasks complete at once without touching any torch, unlike the package, which
        /// switches the camera flash.
        /// </summary>
        public static Task TurnOnAsync() => Task.CompletedTask;
        public static Task TurnOffAsync() => Task.CompletedTask;
    }
}
