/*
 * Exposes the announcement of the logged-in client for binding, copied once when the view model is
 * created, plus a flag telling whether it carries a non-empty validity text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class AnunciosVM : INotifyPropertyChanged
    {
        private Anuncio anuncio;
        public Anuncio Anuncio
        {
            get => anuncio;
            set
            {
                if (Equals(anuncio, value))
                {
                    return;
                }

                anuncio = value;
                OnPropertyChanged(nameof(Anuncio));
            }
        }

        /// <summary>
        /// Derived from Anuncio; no separate change notification is raised for this property.
        /// </summary>
        public bool HasVigenciaAnuncio => !string.IsNullOrEmpty(Anuncio?.VigenciaAnuncio);

        public AnunciosVM()
        {
            // Without an announcement, Anuncio stays null and HasVigenciaAnuncio is false.
            if (AppEnvironment.LogInCliente.Anuncio != null)
            {
                Anuncio = AppEnvironment.LogInCliente.Anuncio;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
