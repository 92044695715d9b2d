/*
 * Shows a message popup with a three-second countdown; when it reaches zero, or the accept button
 * is pressed first, the popup closes and every CancelPedido handler gets Enviar. Back button,
 * background click and the tap gesture only set StopTimer and close, so no handler runs.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpTimerPedido : PopupPage
    {
        public enum CancelarPedido
        {
            Cancelar,
            Enviar
        };
        /// <summary>
        /// SetTimer checks this once per loop pass; setting it ends the countdown and blocks the
        /// automatic send.
        /// </summary>
        bool StopTimer = false;
        /// <summary>
        /// Makes repeated accept clicks send only once.
        /// </summary>
        bool ResultSended = false;
        private List<Action<CancelarPedido>> actions = new List<Action<CancelarPedido>>();

        /// <summary>
        /// Handlers go into actions so each can be invoked after the popup is removed.
        /// </summary>
        public event Action<CancelarPedido> CancelPedido
        {
            add
            {
                actions.Add(value);
            }
            remove
            {
                actions.Remove(value);
            }
        }

        public PopUpTimerPedido(string msj, string msjButton)
        {
            InitializeComponent();
            lblMessage.Text = msj;
            btnAccept.Text = msjButton;

            // Returning false runs this callback once, starting the countdown 0.1 s after
            // construction.
            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
            {
                SetTimer();
                return false;
            });

            //to close the popup
            BackgroundClicked += PopUpTimerPedido_BackgroundClicked;
        }

        protected override bool OnBackButtonPressed()
        {
            StopTimer = true;
            return base.OnBackButtonPressed();
        }

        private async void PopUpTimerPedido_BackgroundClicked(object sender, EventArgs e)
        {
            StopTimer = true;
            await PopupNavigation.Instance.RemovePageAsync(this, true);

        }


        /// <summary>
        /// Trace: the label shows 3 and the animation starts, then three one-second delays show 2,
        /// 1 and 0, leaving seconds at -1, which the increment below restores to 0.
        /// </summary>
        async void SetTimer()
        {

            int seconds = 3;
            lblNumero.Text = seconds.ToString();
            seconds = 3;

            while (seconds >= 0)
            {

                if (StopTimer)
                {
                    break;
                }

                if (seconds.Equals(3))
                {
                    anim.Play();
                }
                else
                {
                    await Task.Delay(1000);
                    lblNumero.Text = seconds.ToString();
                }

                seconds--;
            }

            seconds++;

            // A break leaves seconds at least 1 after the increment, so only an uncancelled
            // countdown gets here.
            if (seconds.Equals(0) && !StopTimer)
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);

                //exucute all actions
                actions.ForEach(x => x?.Invoke(CancelarPedido.Enviar));
            }


        }

        private async void btnAccept_Clicked(object sender, EventArgs e)
        {
            if (!ResultSended)
            {
                ResultSended = true;
                StopTimer = true;
                await PopupNavigation.Instance.RemovePageAsync(this, true);

                //execute all actions
                actions.ForEach(x => x?.Invoke(CancelarPedido.Enviar));
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Closing through the tap invokes no handler.
            StopTimer = true;

            await Navigation.RemovePopupPageAsync(this, true);
        }
    }
}
