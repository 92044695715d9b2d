/*
 * Popup page whose continue button navigates home once, logging any exception with device details
 * and re-enabling the button on failure.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Controller;
using Velnobex.Clases;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GratitudeTaxi : PopupPage
	{
		/// <summary>
		/// Set before navigation so repeated taps do nothing; cleared only when navigation throws.
		/// </summary>
		private bool ContinueAction;
        public GratitudeTaxi()
		{
			InitializeComponent();
		}

        private void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    Methods.GotoHome();
                }
            }
            catch(Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "GratitudeTaxi", "btnContinuar_Clicked"));
                // Resetting the flag lets the user tap again after a failed navigation.
                ContinueAction = false;
            }
        }
    }
}
