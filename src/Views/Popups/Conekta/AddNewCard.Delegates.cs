using Velnobex.Controls;

namespace Velnobex.Views.Popups.Conekta
{
    public partial class AddNewCard : PopUpRender
    {
        // delegado para actualizar las tarjetas 
        public delegate void GetMyCards();
    }
}
