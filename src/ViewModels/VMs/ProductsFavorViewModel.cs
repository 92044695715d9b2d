/*
 * Holds state for a favourite-products screen: a bindable collection of product items and a list
 * of search suggestions. Each nested ProductoFavor raises PropertyChanged for its own notifying
 * properties, so a view can update one row without replacing the collection. LoadCoincidencias
 * turns plain strings into CoincidenciaUI items and swaps the whole suggestion collection in one
 * assignment. The view model's own setters notify only when a different collection instance is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PropertyChanged;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class ProductsFavorViewModel : INotifyPropertyChanged
    {
        ObservableCollection<ProductoFavor> productos { get; set; } = new ObservableCollection<ProductoFavor>();
        public ObservableCollection<ProductoFavor> Productos
        {
            get { return productos; }
            set
            {
                // This is a reference comparison; adding or removing items in place is reported
                // through the ObservableCollection's own events instead.
                if (object.Equals(Productos, value)) return;
                productos = value;
                OnPropertyChanged();
            }
        }

        public class ProductoFavor : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }
            string nombre { get; set; }
            public string Nombre
            {
                get { return nombre; }
                set
                {
                    // Ordinal comparison, so "Pan" to "pan" counts as a change and notifies.
                    if (string.Equals(Nombre, value, StringComparison.Ordinal)) return;
                    nombre = value;
                    OnPropertyChanged();
                }
            }

            string nombreUI { get; set; }
            public string NombreUI
            {
                get { return nombreUI; }
                set
                {
                    if (string.Equals(NombreUI, value, StringComparison.Ordinal)) return;
                    nombreUI = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Plain auto-properties like this one raise no PropertyChanged, so a bound view does
            /// not see later changes to them.
            /// </summary>
            public string cantidadUI { get; set; }

            int cantidad { get; set; }
            public int Cantidad
            {
                get { return cantidad; }
                set
                {
                    if (Cantidad == value) return;
                    cantidad = value;
                    OnPropertyChanged();
                }
            }

            byte[] foto { get; set; }
            public byte[] Foto
            {
                get { return foto; }
                set
                {
                    // Arrays compare by reference: a new array with identical bytes still
                    // notifies, while changing bytes inside the current array does not.
                    if (object.Equals(Foto, value)) return;
                    foto = value;
                    OnPropertyChanged();
                }
            }

            decimal opacityFrame { get; set; }
            public decimal OpacityFrame
            {
                get { return opacityFrame; }
                set
                {
                    // decimal.Equals ignores scale, so setting 1.0m when the value is 1m raises
                    // nothing.
                    if (decimal.Equals(OpacityFrame, value)) return;
                    opacityFrame = value;
                    OnPropertyChanged();
                }
            }

            bool enabledFrame { get; set; }

            public bool EnabledFrame
            {
                get { return enabledFrame; }
                set
                {
                    if (EnabledFrame == value) return;
                    enabledFrame = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Auto-properties without notification: isEditing, VisibleIcon, VisibleImage, FotoUrl,
            /// idArticulo and HasFoto must be set before the item is bound for the view to reflect
            /// them.
            /// </summary>
            public bool isEditing { get; set; }

            public bool VisibleIcon { get; set; }
            public bool VisibleImage { get; set; }

            ImageSource fotoSource { get; set; }
            public ImageSource FotoSource
            {
                get { return fotoSource; }
                set
                {
                    if (object.Equals(FotoSource, value)) return;
                    fotoSource = value;
                    OnPropertyChanged();
                }
            }

            public string FotoUrl { get; set; }
            public long idArticulo { get; set; }
            public bool HasFoto { get; set; }
        }

        #region Busqueda
        ObservableCollection<CoincidenciaUI> articulosCoincidencia { get; set; } = new ObservableCollection<CoincidenciaUI>(); //Mostrar articulos coincidentes cuando se ingrese una burqueda
        public ObservableCollection<CoincidenciaUI> ArticulosCoincidencia
        {
            get { return articulosCoincidencia; }
            set
            {
                if (object.Equals(ArticulosCoincidencia, value)) return;
                articulosCoincidencia = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds the new collection off to the side and assigns it once, so the view gets a single
        /// property change rather than one CollectionChanged event per suggestion. An empty list
        /// still produces a new empty collection and a notification; a null list throws.
        /// </summary>
        public void LoadCoincidencias(List<string> listCoincidencias)
        {
            ObservableCollection<CoincidenciaUI> listCoincidencia = new ObservableCollection<CoincidenciaUI>();
            listCoincidencias.ForEach(lc => {
                listCoincidencia.Add(new CoincidenciaUI { nombre = lc });
            });
            ArticulosCoincidencia = listCoincidencia;
        }

        public class CoincidenciaUI
        {
            public string nombre { get; set; }
        }
        #endregion Busqueda

        public ProductsFavorViewModel() { }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied into a local so a subscriber removed between the null check and
        /// the call cannot cause a null invocation; CallerMemberName fills in the calling
        /// property's name.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Plain data holder with no change notification.
        /// </summary>
        public class ArticuloCoincidenciaHelper
        {
            public string  Nombre { get; set; }
            public string Foto { get; set; }
            public long IdArticulo { get; set; }
        }
    }
}
