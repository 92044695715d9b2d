/*
 * Adds four bindable string fields (name, number, street, references) on top of DireccionCliente,
 * each stored in a private field and raising OnPropertyChanged only when the new value differs
 * from the stored one.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Velnobex.Views.Popups {
    public class DireccionHelper : DireccionCliente {
        private string _nombre;
        private string _numero;
        private string _calle;
        private string _referencias;

        /// <summary>
        /// The == check compares string contents, so assigning an equal string or null twice
        /// returns early and raises no notification.
        /// </summary>
        public string Nombre { get => _nombre; set { if (_nombre == value) return; _nombre = value; OnPropertyChanged(PropertyNames.Nombre); } }
        public string Numero { get => _numero; set { if (_numero == value) return; _numero = value; OnPropertyChanged(PropertyNames.Numero); } }
        public string Calle { get => _calle; set { if (_calle == value) return; _calle = value; OnPropertyChanged(PropertyNames.Calle); } }
        public string Referencias { get => _referencias; set { if (_referencias == value) return; _referencias = value; OnPropertyChanged(PropertyNames.Referencias); } }

    }


}
