using Xamarin.Forms;

namespace Velnobex.Helpers
{
    // Template selector of a business's product list (BusinessDetailPage's listMain): every product row takes the one
    // template the page gives it (its DataTemplate).
    public class ListTypeTemplateSucursal : DataTemplateSelector
    {
        public DataTemplate DataTemplate { get; set; }

        /// <summary>
        /// Item and container are ignored. A null DataTemplate gives null.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => DataTemplate;
    }
}
