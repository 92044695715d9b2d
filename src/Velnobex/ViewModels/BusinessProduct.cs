/*
 * Plain data holders for views: a product entry with its star icons, a schedule row of day and
 * text with a label style, and an image wrapper used for one star.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class BusinessProduct
    {
        public int ID { set; get; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Precio { get; set; }
        public int Ranking { get; set; }
        public ImageSource Photo { get; set; }
        public List<Icon> Stars { get; set; }
    }
    public class HorariosHelper
    {
        public string Dia { get; set; }
        public string Texto { get; set; }
        /// <summary>
        /// Looked up in the application resources on every construction, so Application.Current
        /// must exist and hold this key.
        /// </summary>
        public Style StyleText { get; set; } = (Style)Application.Current.Resources["Label-Palanquin-Regular"];
    }
    public class Icon
    {
        public ImageSource star { get; set; }
    }
}
