/*
 * Code-behind for a popup page where the user picks a person: themself ("Yo"), the business owner,
 * or someone else. The three check boxes work as a single choice: checking one unchecks the other
 * two, and each uncheck raises that box's own handler, so the handlers run in chains. The first
 * two choices dim and disable the name and type entries and put a fixed label in the type entry.
 * "Someone else" enables both entries for typing. A downward swipe closes the page.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;

using Velnobex.Controls;
using Velnobex.Helpers;
using Velnobex.Managers;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;

using User = Velnobex.Helpers.Settings;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Forms.GoogleMaps;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionsShipping : PopUpRender
    {
        public DirectionsShipping ()
        {
            InitializeComponent ();
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only a downward swipe closes the page; other directions are ignored.
            if (e.Direction == SwipeDirection.Down)
            {
                Navigation.PopModalAsync();
            }
        }

        #region Eventos_Click

        #region Eventos_CheckBoxs

        private void CheckBoxYo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checkYo.IsChecked)
            {
                // Unchecking a box raises its handler. For example, unchecking the owner box runs
                // its else branch, which sets both frames back to opacity 1, so the dimming below
                // has to come after these lines.
                checkPropietario.IsChecked = false;
                checkAlguien.IsChecked = false;
                frameName.Opacity = 0.5;
                entryNamePerson.IsEnabled = false;
                // The name is cleared and the type holds a fixed label, so the entries reflect the
                // chosen role even while disabled.
                entryNamePerson.Text = "";
                frameDetailsPerson.Opacity = 0.5;
                entryTipoPerson.IsEnabled = false;
                entryTipoPerson.Text = "Yo";
            }
            else
            {
                frameName.Opacity = 1;
                frameDetailsPerson.Opacity = 1;
            }
        }

        private void checkPropietario_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checkPropietario.IsChecked)
            {
                // Same ordering as the "Yo" handler: the boxes are unchecked first so their
                // handlers cannot undo the dimming that follows.
                checkYo.IsChecked = false;
                checkAlguien.IsChecked = false;
                frameName.Opacity = 0.5;
                entryNamePerson.IsEnabled = false;
                entryNamePerson.Text = "";
                frameDetailsPerson.Opacity = 0.5;
                entryTipoPerson.IsEnabled = false;
                entryTipoPerson.Text = "Propietario del negocio";
            }
            else
            {
                frameName.Opacity = 1;
                frameDetailsPerson.Opacity = 1;
            }
        }

        private void CheckBoxAlguien_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checkAlguien.IsChecked)
            {
                frameName.Opacity = 1;
                entryNamePerson.IsEnabled = true;
                frameDetailsPerson.Opacity = 1;
                entryTipoPerson.IsEnabled = true;
                // Clears a fixed label left by an earlier "Yo" or owner choice so the user can
                // type their own value.
                entryTipoPerson.Text = "";

                // Unchecking "Yo" here runs its else branch, which only resets opacity to 1, so
                // the entries stay enabled.
                checkYo.IsChecked = false;
                checkPropietario.IsChecked = false;
            }
            else
            {
                // The entries' text is left as it was; only their opacity and editability change.
                frameName.Opacity = 0.5;
                entryNamePerson.IsEnabled = false;
                frameDetailsPerson.Opacity = 0.5;
                entryTipoPerson.IsEnabled = false;
            }
        }
        #endregion
        #endregion
    }
}
