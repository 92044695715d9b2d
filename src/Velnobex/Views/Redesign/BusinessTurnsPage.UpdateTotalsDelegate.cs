/*
 * Declares a parameterless, void-returning delegate type nested in this page.
 */
using Xamarin.Forms;

namespace Velnobex.Views.Redesign
{
    public partial class BusinessTurnsPage : ContentPage
    {
        /// <summary>
        /// Any method taking no arguments and returning nothing matches it.
        /// </summary>
        public delegate void UpdateTotals();
    }
}
