/*
 * Shows a branch's delivery hours in the device's local time and closes itself from a button. The
 * constructor takes the start and end times of day, treats them as UTC on today's date, converts
 * them to the device's zone and writes the range to a label. A flag keeps the close button from
 * running twice while removal is in progress.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using NodaTime;
using Velnobex.Behaviors;

using Velnobex.Models;
using Velnobex.Services;
using static Velnobex.Models.DisponibilidadSucursal;
using Rg.Plugins.Popup.Services;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpNoServiceDelivery : PopupPage
    {
        private bool ActionClose { get => lpd;
            set
            {
                if (lpd == value) return;
                lpd = value;
                OnPropertyChanged("ActionClose");
            }
        }

        private bool lpd = true;

        public PopUpNoServiceDelivery(DisponibilidadHorarioSucursalV2 disponibilidadHorarioSucursal)
        {
            InitializeComponent();
            // Turns the device's default TZDB zone id into a TimeZoneInfo for the conversion
            // below.
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(DateTimeZoneProviders.Tzdb.GetSystemDefault().Id);
            DateTime date = DateTime.Today;
            DateTime dateStart = disponibilidadHorarioSucursal.horaInicio;
            DateTime dateEnd = disponibilidadHorarioSucursal.horaFin;

            // Only the time of day is kept and set on today's date, so a 14:00 end in a UTC-6 zone
            // shows as 8:00.
            DateTime ds = new DateTime(date.Year, date.Month, date.Day) + dateStart.TimeOfDay;
            DateTime de = new DateTime(date.Year, date.Month, date.Day) + dateEnd.TimeOfDay;

            DateTime dsConvert = TimeZoneInfo.ConvertTimeFromUtc(ds, timeZone);
            DateTime deConvert = TimeZoneInfo.ConvertTimeFromUtc(de, timeZone);

            lblText.Text = dsConvert.ToShortTimeString() + " a " + deConvert.ToShortTimeString();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A second tap during the removal returns here, and the flag is set back to true
                // afterwards.
                if (ActionClose == false) return;
                ActionClose = false;
                await PopupNavigation.Instance.RemovePageAsync(this);
                ActionClose = true;
            }
            catch (Exception)
            {
                // Resetting on failure lets the user try closing again.
                ActionClose = true;
            }
        }
    }
}
