/*
 * Chooses a list cell for each chat message: messages whose user is "Cliente" get the outgoing
 * cell, and all other messages get the incoming cell.
 */
using Velnobex.Models;
using Velnobex.Views.Cells;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    class ChatTemplateSelector : DataTemplateSelector
    {
        private DataTemplate incomingDataTemplate;
        private DataTemplate outgoingDataTemplate;

        public ChatTemplateSelector()
        {
            this.incomingDataTemplate = new DataTemplate(typeof(InconmingViewCell));
            this.outgoingDataTemplate = new DataTemplate(typeof(OutgoingViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not ChatMensajesInfo get no template, and null is returned for them.
            var messageVm = item as ChatMensajesInfo;

            if (messageVm == null)
                return null;

            return messageVm.user == "Cliente" ? outgoingDataTemplate : incomingDataTemplate;
        }
    }
}
