/*
 * Trigger action that flips a label's look between two application resource colors each time its
 * trigger fires.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Helpers
{
    public class ChangeColorLabel : TriggerAction<Label>
    {
        protected override void Invoke(Label lbl)
        {
            // Any color other than GrayOxfordVelnobex, including GreenVelnobex, goes to the else
            // branch and resets the label.
            if (lbl.TextColor.Equals(Application.Current.Resources["GrayOxfordVelnobex"]))
            {
                lbl.TextColor = (Color)Application.Current.Resources["GreenVelnobex"];
                lbl.TextDecorations = TextDecorations.Underline;
            }
            else
            {
                lbl.TextColor = (Color)Application.Current.Resources["GrayOxfordVelnobex"];
                lbl.TextDecorations = TextDecorations.None;
            }
        }
    }
}
