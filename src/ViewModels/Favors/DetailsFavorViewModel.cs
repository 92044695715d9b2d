/*
 * Holds the display values for one favor's detail screen and raises a change notification for each
 * of them. LoadInfoFavor is the only method that fills it: it copies and reformats fields from a
 * MyFavorsViewModel.FavorUI, picks labels by service and person type, and rebuilds the article
 * list with photo URLs and icon or image visibility flags. Every setter skips its notification
 * when the new value equals the stored one, so loading the same data twice causes no refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models;
using Velnobex.Services;

namespace Velnobex.ViewModels.Favors
{
    public class DetailsFavorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty collection, so bindings read an empty list rather than null until
        /// LoadInfoFavor replaces it.
        /// </summary>
        private ObservableCollection<ServicioArticulos> _articulos = new ObservableCollection<ServicioArticulos>();

        /// <summary>
        /// Private mirror of Articulos whose setter announces both names, so one public assignment
        /// raises Articulos twice and articulos once; handlers must tolerate repeated events.
        /// </summary>
        private ObservableCollection<ServicioArticulos> articulos
        {
            get { return this._articulos; }
            set
            {
                // Assigning the same collection instance returns early with no event; adds and
                // removes inside the collection are reported by the collection itself, not by this
                // setter.
                if (Equals(this.articulos, value))
                    return;

                this._articulos = value;
                OnPropertyChange(nameof(Articulos));
                OnPropertyChange(nameof(articulos));
            }
        }

        public ObservableCollection<ServicioArticulos> Articulos
        {
            get { return this.articulos; }
            set
            {
                if (Equals(this.Articulos, value))
                    return;

                this.articulos = value;
                OnPropertyChange(nameof(Articulos));
            }
        }

        private string fecha;

        public string Fecha
        {
            get { return this.fecha; }
            set
            {
                // Ordinal comparison is exact and case-sensitive: replacing "abc" with "ABC"
                // raises a notification, while two nulls count as equal and raise none. Every
                // string property here follows the same rule.
                if (String.Equals(this.fecha, value, StringComparison.Ordinal))
                    return;

                this.fecha = value;
                OnPropertyChange(nameof(Fecha));
            }
        }

        private string tituloOrigen;

        public string TituloOrigen
        {
            get { return this.tituloOrigen; }
            set
            {
                if (String.Equals(this.tituloOrigen, value, StringComparison.Ordinal))
                    return;

                this.tituloOrigen = value;
                OnPropertyChange(nameof(TituloOrigen));
            }
        }

        private string tituloDestino;

        public string TituloDestino
        {
            get { return this.tituloDestino; }
            set
            {
                if (String.Equals(this.tituloDestino, value, StringComparison.Ordinal))
                    return;

                this.tituloDestino = value;
                OnPropertyChange(nameof(TituloDestino));
            }
        }

        private string origen;

        public string Origen
        {
            get { return this.origen; }
            set
            {
                if (String.Equals(this.origen, value, StringComparison.Ordinal))
                    return;

                this.origen = value;
                OnPropertyChange(nameof(Origen));
            }
        }

        private string destino;

        public string Destino
        {
            get { return this.destino; }
            set
            {
                if (String.Equals(this.destino, value, StringComparison.Ordinal))
                    return;

                this.destino = value;
                OnPropertyChange(nameof(Destino));
            }
        }

        private string tituloNumeroObjetos;

        public string TituloNumeroObjetos
        {
            get { return this.tituloNumeroObjetos; }
            set
            {
                if (String.Equals(this.tituloNumeroObjetos, value, StringComparison.Ordinal))
                    return;

                this.tituloNumeroObjetos = value;
                OnPropertyChange(nameof(TituloNumeroObjetos));
            }
        }

        private string numeroObjetos;

        public string NumeroObjetos
        {
            get { return this.numeroObjetos; }
            set
            {
                if (String.Equals(this.numeroObjetos, value, StringComparison.Ordinal))
                    return;

                this.numeroObjetos = value;
                OnPropertyChange(nameof(NumeroObjetos));
            }
        }

        private string total;

        public string Total
        {
            get { return this.total; }
            set
            {
                if (String.Equals(this.total, value, StringComparison.Ordinal))
                    return;

                this.total = value;
                OnPropertyChange(nameof(Total));
            }
        }

        private string tituloFavor;

        public string TituloFavor
        {
            get { return this.tituloFavor; }
            set
            {
                if (String.Equals(this.tituloFavor, value, StringComparison.Ordinal))
                    return;

                this.tituloFavor = value;
                OnPropertyChange(nameof(TituloFavor));
            }
        }

        private string titleID;

        public string TitleID
        {
            get { return this.titleID; }
            set
            {
                if (String.Equals(this.titleID, value, StringComparison.Ordinal))
                    return;

                this.titleID = value;
                OnPropertyChange(nameof(TitleID));
            }
        }

        private string clienteProporciona;

        public string ClienteProporciona
        {
            get { return this.clienteProporciona; }
            set
            {
                if (String.Equals(this.clienteProporciona, value, StringComparison.Ordinal))
                    return;

                this.clienteProporciona = value;
                OnPropertyChange(nameof(ClienteProporciona));
            }
        }

        private string clienteRecibe;

        public string ClienteRecibe
        {
            get { return this.clienteRecibe; }
            set
            {
                if (String.Equals(this.clienteRecibe, value, StringComparison.Ordinal))
                    return;

                this.clienteRecibe = value;
                OnPropertyChange(nameof(ClienteRecibe));
            }
        }

        private decimal costoEstimado;

        public decimal CostoEstimado
        {
            get { return this.costoEstimado; }
            set
            {
                // Decimal equality compares value, not scale: changing 10.0m to 10.00m is skipped,
                // so a view that shows the scale keeps the old text.
                if (this.costoEstimado == value)
                    return;

                this.costoEstimado = value;
                OnPropertyChange(nameof(CostoEstimado));
            }
        }

        private decimal costoFavor;

        public decimal CostoFavor
        {
            get { return this.costoFavor; }
            set
            {
                if (this.costoFavor == value)
                    return;

                this.costoFavor = value;
                OnPropertyChange(nameof(CostoFavor));
            }
        }

        private decimal comisionVelnobex;

        public decimal ComisionVelnobex
        {
            get { return this.comisionVelnobex; }
            set
            {
                if (this.comisionVelnobex == value)
                    return;

                this.comisionVelnobex = value;
                OnPropertyChange(nameof(ComisionVelnobex));
            }
        }

        /// <summary>
        /// infoFavor, its Pago and its Articulos must be non-null, since each is dereferenced
        /// directly; a null throws partway through, and properties already assigned keep their new
        /// values.
        /// </summary>
        internal void LoadInfoFavor(MyFavorsViewModel.FavorUI infoFavor)
        {
            // ToShortDateString follows the current culture, so the same date can display in a
            // different order on differently configured devices.
            Fecha = infoFavor.Fecha.ToShortDateString();
            TituloOrigen = infoFavor.IdTipoServicio.Equals(3L) ? "Compra:" : "Recolección:";
            TituloDestino = infoFavor.TitleDestino;
            Origen = infoFavor.Origen;
            Destino = infoFavor.Destino;
            TituloNumeroObjetos = infoFavor.TitleNumeroObjetos;
            NumeroObjetos = infoFavor.NumeroObjetos;
            // Only the exact, case-sensitive title "Necesito recoger algo" is swapped for
            // "Necesito un favor"; every other title passes through unchanged.
            TituloFavor = infoFavor.TitleFavor == "Necesito recoger algo" ? "Necesito un favor" : infoFavor.TitleFavor;
            TitleID = infoFavor.TitleID;
            // With id_tipo_persona 3 the name is shown as is; with 1 the text "Yo" is shown; any
            // other value shows the name, or an empty string when the name is null. A missing
            // ClienteProporciona yields an empty string.
            if (infoFavor.ClienteProporciona != null && infoFavor.ClienteProporciona.id_tipo_persona.Equals(3))
                ClienteProporciona = infoFavor.ClienteProporciona.nombre;
            else
                ClienteProporciona = (infoFavor.ClienteProporciona != null ? (infoFavor.ClienteProporciona.id_tipo_persona.Equals(1) ? "Yo" : infoFavor.ClienteProporciona.nombre ?? "") : "");
            // Same rule as above, except other person types show name and parentesco joined by
            // "/"; a null parentesco concatenates as empty, so name "N" with no parentesco becomes
            // "N/".
            if (infoFavor.ClienteRecibe != null && infoFavor.ClienteRecibe.id_tipo_persona.Equals(3))
                ClienteRecibe = infoFavor.ClienteRecibe.nombre;
            else
                ClienteRecibe = (infoFavor.ClienteRecibe != null ? (infoFavor.ClienteRecibe.id_tipo_persona.Equals(1) ? "Yo" : infoFavor.ClienteRecibe.nombre + "/" + infoFavor.ClienteRecibe.parentesco) : "");
            // Total is taken as a ready string and is not computed here from these three amounts.
            CostoEstimado = infoFavor.Pago.costoEstimadoProductos;
            CostoFavor = infoFavor.Pago.costoEnvio;
            // A null commission displays as 0 instead of failing on the cast.
            ComisionVelnobex = infoFavor.Pago.comisionVelnobex == null ? 0 : (decimal)infoFavor.Pago.comisionVelnobex;
            Total = infoFavor.Total;

            // The list is built in full and assigned once, so the view gets one collection
            // replacement instead of one add notification per article.
            ObservableCollection<ServicioArticulos> values = new ObservableCollection<ServicioArticulos>();
            infoFavor.Articulos.ForEach(a => {
                values.Add(new ServicioArticulos {
                    nombre = a.nombre,
                    cantidad = a.cantidad,
                    foto = String.IsNullOrEmpty(a.foto) ? "" : APIService.URL + "/" + a.foto,
                    VisibleIcon = String.IsNullOrEmpty(a.foto),
                    VisibleImage = !String.IsNullOrEmpty(a.foto)
                });
            });
            Articulos = values;
        }

        #region NOTIFYCHANGED
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name only when the argument is omitted; every setter here
        /// passes nameof explicitly.
        /// </summary>
        void OnPropertyChange([CallerMemberName]string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
