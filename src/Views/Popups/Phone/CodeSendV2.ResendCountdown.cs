/*
 * Runs a resend countdown for the code popup: it disables both send buttons by restyling them and
 * detaching their click handlers, then counts a label down once per second from Seconds to zero,
 * restoring the buttons and label color at zero.
 */
using Rg.Plugins.Popup.Services;
using Sharpnado.Shadows;
using System;
using System.Timers;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Phone
{
    public partial class CodeSendV2 : Rg.Plugins.Popup.Pages.PopupPage
    {
        public delegate void ValidNumber();

        private async void SendData()
        {
            try
            {
                sendWA.Style = (Style)Application.Current.Resources["Short-Button-Velnobex-Line-Disabled"];
                // With the handler detached, taps on the disabled-looking button do nothing until
                // zero re-attaches it.
                this.sendWA.Clicked -= senWA_Clicked;


                getCode.Style = (Style)Application.Current.Resources["Short-Button-Velnobex-DisabledGray"];
                this.getCode.Clicked -= getCode_Clicked;

                timer.TextColor = (Color)Application.Current.Resources["GreenVelnobex"];

                // With Seconds at 90, the label shows (1:30) first and ends at (0:00), after
                // Seconds plus one passes.
                for (int i = Seconds; i >= 0; i--)
                {
                    TimeSpan t = TimeSpan.FromSeconds(i);
                    this.timer.Text = $"({t.ToString(@"m\:ss")})";
                    if (i == 0)
                    {
                        sendWA.Style = (Style)Application.Current.Resources["Short-Button-Velnobex-Line"]; ;
                        getCode.Style = (Style)Application.Current.Resources["Short-Button-Velnobex"];

                        this.sendWA.Clicked += senWA_Clicked;
                        this.getCode.Clicked += getCode_Clicked;

                        this.timer.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    }
                    // The await frees the UI thread between ticks, so each label update is drawn.
                    await System.Threading.Tasks.Task.Delay(1000);
                }

            }
            catch (Exception)
            { }
        }
    }
}
