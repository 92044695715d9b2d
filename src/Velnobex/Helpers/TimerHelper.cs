/*
 * Cooldown counter. StartTimer marks the helper unavailable, asks the server for a delay in
 * seconds, then lowers newSeconds once per second on the platform timer until it reaches zero,
 * when IsAvialable turns true again.
 */
using System;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Forms;

namespace Velnobex.Helpers
{
    public class TimerHelper
    {
        public bool IsAvialable { get; private set; } = true;

        public double newSeconds { get; private set; }

        public async void StartTimer()
        {
            IsAvialable = false;

            var trans = await UsuariosController.GetDelayTime();
            // A failed request or failed result gives 0. The first tick then drops to -1, clamps
            // to 0 and ends the cooldown after one second.
            newSeconds = trans.IsSuccess() && trans.Result.IsSuccess() ? trans.Result.Result : 0;

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                newSeconds--;
                if (newSeconds > 0)
                    return true;

                newSeconds = 0;
                IsAvialable = true;
                return false;
            });
        }
    }
}
