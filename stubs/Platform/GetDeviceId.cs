// Stand-in for the phone's IGetDeviceId: the push-notification token of this device and the user it is bound to.
using System;
using Velnobex.Interfaces;
using Velnobex.Platform;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(GetDeviceId))]
namespace Velnobex.Platform
{
    public class GetDeviceId : IGetDeviceId
    {
        public string GetID()
        {
            if (!Preferences.ContainsKey("device_token"))
                Preferences.Set("device_token", Guid.NewGuid().ToString("N"));
            return Preferences.Get("device_token", string.Empty);
        }

        public void SetIdFirebase(string token, int idUsuario) => Preferences.Set("device_token_user", $"{token}:{idUsuario}");
    }
}
