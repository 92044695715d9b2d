// Stand-in for Xamarin.Forms.OpenWhatsApp (not the real package): Chat.Open records the WhatsApp deep link in Xamarin.Forms.StandIn.Opened.Uris.
using System;

namespace Xamarin.Forms.OpenWhatsApp
{
    public static class Chat
    {
        public static void Open(string phoneNumber, string message = null)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber)) throw new ArgumentNullException(nameof(phoneNumber));
            Xamarin.Forms.StandIn.Opened.Uris.Add(message == null ? $"whatsapp:{phoneNumber}" : $"whatsapp:{phoneNumber}?text={message}");
        }
    }
}
