/*
 * Turns a search response of branches (Sucursals) into a display-ready list for binding.
 * LoadSucursales runs from the constructor and can be called again. It fills in a missing photo
 * from the matching Socio entry and sets opacity, address text, preparation-time text and star
 * images. It also sets a formatted travel time, a rounded distance, a full photo URL and an
 * animation file, then publishes the list through Sucursales. ExistSucursales and
 * MessageDataNoFound are set as opposites to switch the view between the list and an empty-result
 * message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Services;

namespace Velnobex.ViewModels
{
    public class CategoriesVM : INotifyPropertyChanged

    {
        private List<Sucursal> _sucursales;

        /// <summary>
        /// Like the other paired properties, a change here raises "Sucursales", then "sucursales",
        /// and again "Sucursales" when the public setter is the caller.
        /// </summary>
        private List<Sucursal> sucursales
        {
            get { return _sucursales; }
            set
            {
                if (Equals(sucursales, value))
                    return;
                _sucursales = value;
                OnPropertyChanged("Sucursales");
                OnPropertyChanged("sucursales");
            }
        }

        public List<Sucursal> Sucursales
        {
            get { return sucursales; }
            set
            {
                // Reference comparison: assigning the same list instance raises nothing, so edits
                // made inside an already bound list are not announced.
                if (sucursales == value)
                    return;
                sucursales = value;
                OnPropertyChanged("Sucursales");
            }
        }

        private bool _existSucursales;

        public bool ExistSucursales
        {
            get { return _existSucursales; }
            set
            {
                if (_existSucursales == value)
                    return;

                _existSucursales = value;
                OnPropertyChanged("ExistSucursales");
            }
        }
        private bool _MessageDataNoFound;

        public bool MessageDataNoFound
        {
            get { return _MessageDataNoFound; }
            set
            {
                if (_MessageDataNoFound == value)
                    return;

                _MessageDataNoFound = value;
                OnPropertyChanged("MessageDataNoFound");
            }
        }

        /// <summary>
        /// Loads immediately, so the transaction must already hold its result when the view model
        /// is created.
        /// </summary>
        public CategoriesVM(Transaction<PaginationClass<SearchResponse>> transaction)
        {
            LoadSucursales(transaction);
        }

        public void LoadSucursales(Transaction<PaginationClass<SearchResponse>> transaction)
        {
            List<Sucursal> sucursales = new List<Sucursal>();
            // The response chain is dereferenced without null checks. An empty Sucursals list
            // takes the else branch and leaves Sucursales as it was.
            if (transaction.Result.Result.Sucursals.Count > 0)
            {
                ExistSucursales = true;
                MessageDataNoFound = false;
                // Each item is modified in place, so the objects inside transaction change as well
                // as the list built here.
                foreach (SucursalSearchResponse sucursal in transaction.Result.Result.Sucursals)
                {
                    if (string.IsNullOrEmpty(sucursal.foto))
                    {
                        // Find returns null when no Socio has the branch's id_socio, which leaves
                        // foto null so the default image is chosen further down.
                        sucursal.foto = transaction.Result.Result.Socio.Find(x => x.ID == sucursal.id_socio)?.foto;
                    }

                    // A null abierta is treated as closed; open branches keep whatever
                    // OpacityImage they already had.
                    if (sucursal.abierta == null || !sucursal.abierta.Value)
                    {
                        sucursal.OpacityImage = (decimal)0.8;
                    }

                    // Parts are joined with single spaces, so an empty part leaves a double space
                    // in the address.
                    sucursal.direccion = sucursal.calle + " " + sucursal.noExt + " " + sucursal.colonia + " " + sucursal.municipio + " " + sucursal.estado;

                    sucursal.TiempoPreparacionUI = "Tiempo de preparación: " + sucursal.TiempoPreparacion;

                    SetQualifySucursal(sucursal, sucursal.calificacion);
                    // Math.Round rounds halves to even by default, so 44.5 minutes becomes 44 and
                    // 45.5 becomes 46.
                    double tv = Math.Round(Convert.ToDouble(sucursal.tiempo_viaje), 0);
                    // From an hour up, hours and minutes are shown; 135 minutes gives "2 hrs 15
                    // min.".
                    if (tv >= 60)
                    {
                        TimeSpan result = TimeSpan.FromMinutes(tv);
                        sucursal.tiempo_viaje = String.Format("{0} hrs {1} min.", result.Hours, result.Minutes);
                    }
                    else
                    {
                        // The "%m" format prints only the minutes component, so 45 gives "45
                        // min.".
                        sucursal.tiempo_viaje = (TimeSpan.FromMinutes(tv).ToString(@"%m") + " min.");
                    }
                    sucursal.distancia = Math.Round(sucursal.distancia, 2);
                    // Runs after the Socio fallback, so a borrowed photo also gets the
                    // APIService.URL prefix. ic_prodef is used only when neither source had a
                    // photo.
                    sucursal.foto = string.IsNullOrEmpty(sucursal.foto) ? "ic_prodef" : APIService.URL + "/" + sucursal.foto;
                    sucursal.AnimationNegocio = !sucursal.menu ? "anim_delivery.json" : "anim_menu2.json";

                    sucursales.Add(sucursal);
                }
                // List<T> raises no change events, so a bound view refreshes only when the
                // property's reference changes. Passing through null makes the view drop the old
                // list before the new one is bound.
                Sucursales = null;
                Sucursales = sucursales;
            }
            else
            {
                // Sucursales is not cleared here, so a list from an earlier call stays in place
                // behind the not-found message.
                ExistSucursales = false;
                MessageDataNoFound = true;
            }
        }

        /// <summary>
        /// Maps a 1 to 10 rating onto five star images, two rating points per star: 1–2 give one
        /// full star, 3–4 two, 5–6 three, 7–8 four and 9–10 five. Any other value, including 0,
        /// negatives or anything above 10, gives five empty stars. For example, 7 sets star1 to
        /// star4 full and star5 empty.
        /// </summary>
        private void SetQualifySucursal(Sucursal sucursal, Int32 calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 2:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 3:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 4:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 5:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 6:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 7:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_empty";
                    break;
                case 8:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_empty";
                    break;
                case 9:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_full";
                    break;
                case 10:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_full";
                    break;
                default:
                    sucursal.star1 = "star_empty";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passing the name as a literal string, as the setters above do, raises it exactly as
        /// given; with no subscribers nothing is raised.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }


    }
}
