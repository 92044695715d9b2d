/*
 * Runs the cancel flow and a few gestures of the favor payment popup. Tapping cancel opens a
 * single confirmation popup, guarded by CancelAction, which is cleared when that popup disappears
 * or after confirming. Confirming pops every popup, guarded by GoToHomeAction. A retry tap shakes
 * when there is no internet, and a right swipe on iOS removes this popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    public partial class PayFavor : Rg.Plugins.Popup.Pages.PopupPage
    {
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                // CancelAction stops repeated taps from stacking several confirmation popups
                // before the current one disappears.
                if (!CancelAction)
                {
                    CancelAction = true;
                    var pagePopup = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu favor.");
                    PopupNavigation.Instance.PushAsync(pagePopup, true);
                    pagePopup.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                    pagePopup.Disappearing += Confirm_Disappearing;
                }
            }
            catch (Exception ex)
            {
                // Resetting the flag lets a later tap try again after a failure.
                CancelAction = false;
                Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeFavor.xaml.cs", "Cancel_Tapped"));
            }
        }

        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        private void Confirm_ConfirmTappedEvent()
        {
            try
            {
                // GoToHomeAction is only reset in the catch, so a successful confirmation runs
                // once per page instance.
                if (!GoToHomeAction)
                {
                    GoToHomeAction = true;
                    var HomePage = new Views.Redesign.Home();
                    Device.BeginInvokeOnMainThread(async () =>
                        await PopupNavigation.Instance.TryPopAllAsync()
                    );
                    CancelAction = false;
                }
            }
            catch (Exception ex)
            {
                GoToHomeAction = false;
                Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeFavor.xaml.cs", "Confirm_ConfirmTappedEvent"));
            }
        }

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            // With internet access this tap does nothing here.
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // The swipe is handled only on iOS.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }
    }
}
