/*
 * Supplies the rating screen with one editable row per rating category. LoadCalificaciones turns a
 * list of TipoCalificacionServicio into CalificacionUI rows, each holding the category text and
 * ID, a score, a comment and five star image strings, then replaces the whole collection in one
 * assignment. Each row starts with all five stars set to the "StarEmpty" application resource and
 * raises its own change notifications, so views can bind to single stars. Nothing here links the
 * numeric score to the star strings; code that changes one must update the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models.Calificaciones;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Favors
{
    public class RateFavorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Initialised empty so the bound list is never null before LoadCalificaciones runs.
        /// </summary>
        private ObservableCollection<CalificacionUI> _calificaciones = new ObservableCollection<CalificacionUI>();
        /// <summary>
        /// Row model whose PropertyChanged event is separate from the outer view model's event, so
        /// listeners must subscribe per row.
        /// </summary>
        public class CalificacionUI : INotifyPropertyChanged
        {
            /// <summary>
            /// Each row reads the resource at construction, so Application.Current and its
            /// "StarEmpty" entry must exist before any row is created; the cast throws if the entry
            /// is not a string.
            /// </summary>
            private string _star1 = (string)Application.Current.Resources["StarEmpty"];
            private string _star2 = (string)Application.Current.Resources["StarEmpty"];
            private string _star3 = (string)Application.Current.Resources["StarEmpty"];
            private string _star4 = (string)Application.Current.Resources["StarEmpty"];
            private string _star5 = (string)Application.Current.Resources["StarEmpty"];
            private string titulo;

            public string Titulo
            {
                get { return this.titulo; }
                set
                {
                    if (String.Equals(this.titulo, value, StringComparison.Ordinal))
                        return;

                    this.titulo = value;
                    OnPropertyChanged(nameof(Titulo));
                }
            }

            private int idCalificacion;

            public int IdCalificacion
            {
                get { return this.idCalificacion; }
                set
                {
                    // Only a real change raises an event: setting 0, the default, on a fresh row
                    // is skipped.
                    if (this.idCalificacion == value)
                        return;

                    this.idCalificacion = value;
                    OnPropertyChanged(nameof(IdCalificacion));
                }
            }



            private int calificacion;

            /// <summary>
            /// No range is enforced; any int, including negatives or values above five, is stored
            /// as given.
            /// </summary>
            public int Calificacion
            {
                get { return this.calificacion; }
                set
                {
                    if (this.calificacion == value)
                        return;

                    this.calificacion = value;
                    OnPropertyChanged(nameof(Calificacion));
                }
            }

            private string comentario;

            public string Comentario
            {
                get { return this.comentario; }
                set
                {
                    if (String.Equals(this.comentario, value, StringComparison.Ordinal))
                        return;

                    this.comentario = value;
                    OnPropertyChanged(nameof(Comentario));
                }
            }

            /// <summary>
            /// Private mirrors of the Star properties announce both the public and private names,
            /// so one public assignment raises the public name twice; listeners should not count
            /// events.
            /// </summary>
            private string star1
            {
                get { return this._star1; }
                set
                {
                    if (String.Equals(this._star1, value, StringComparison.Ordinal))
                        return;

                    this._star1 = value;
                    OnPropertyChanged(nameof(Star1));
                    OnPropertyChanged(nameof(star1));
                }
            }

            private string star2
            {
                get { return this._star2; }
                set
                {
                    if (String.Equals(this._star2, value, StringComparison.Ordinal))
                        return;

                    this._star2 = value;
                    OnPropertyChanged(nameof(Star2));
                    OnPropertyChanged(nameof(star2));
                }
            }

            private string star3
            {
                get { return this._star3; }
                set
                {
                    if (String.Equals(this._star3, value, StringComparison.Ordinal))
                        return;

                    this._star3 = value;
                    OnPropertyChanged(nameof(Star3));
                    OnPropertyChanged(nameof(star3));
                }
            }

            private string star4
            {
                get { return this._star4; }
                set
                {
                    if (String.Equals(this._star4, value, StringComparison.Ordinal))
                        return;

                    this._star4 = value;
                    OnPropertyChanged(nameof(Star4));
                    OnPropertyChanged(nameof(star4));
                }
            }

            private string star5
            {
                get { return this._star5; }
                set
                {
                    if (String.Equals(this._star5, value, StringComparison.Ordinal))
                        return;

                    this._star5 = value;
                    OnPropertyChanged(nameof(Star5));
                    OnPropertyChanged(nameof(star5));
                }
            }

            public string Star1
            {
                get { return this.star1; }
                set
                {
                    if (String.Equals(this.Star1, value, StringComparison.Ordinal))
                        return;

                    this.star1 = value;
                    OnPropertyChanged(nameof(Star1));
                }
            }

            public string Star2
            {
                get { return this.star2; }
                set
                {
                    if (String.Equals(this.Star2, value, StringComparison.Ordinal))
                        return;

                    this.star2 = value;
                    OnPropertyChanged(nameof(Star2));
                }
            }

            public string Star3
            {
                get { return this.star3; }
                set
                {
                    if (String.Equals(this.Star3, value, StringComparison.Ordinal))
                        return;

                    this.star3 = value;
                    OnPropertyChanged(nameof(Star3));
                }
            }

            public string Star4
            {
                get { return this.star4; }
                set
                {
                    if (String.Equals(this.Star4, value, StringComparison.Ordinal))
                        return;

                    this.star4 = value;
                    OnPropertyChanged(nameof(Star4));
                }
            }

            public string Star5
            {
                get { return this.star5; }
                set
                {
                    if (String.Equals(this.Star5, value, StringComparison.Ordinal))
                        return;

                    this.star5 = value;
                    OnPropertyChanged(nameof(Star5));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Same mirror pattern: replacing the collection through Calificaciones raises
        /// Calificaciones twice and calificaciones once, while assigning the current instance does
        /// nothing.
        /// </summary>
        private ObservableCollection<CalificacionUI> calificaciones
        {
            get { return this._calificaciones; }
            set
            {
                if (Equals(this.calificaciones, value))
                    return;

                this._calificaciones = value;
                OnPropertyChanged(nameof(Calificaciones));
                OnPropertyChanged(nameof(calificaciones));
            }
        }
        public ObservableCollection<CalificacionUI> Calificaciones
        {
            get { return this.calificaciones; }
            set
            {
                if (Equals(this.Calificaciones, value))
                    return;

                this.calificaciones = value;
                OnPropertyChanged(nameof(Calificaciones));
            }
        }

        /// <summary>
        /// A null list throws before Calificaciones changes, leaving the previous rows in place; an
        /// empty list replaces them with an empty collection.
        /// </summary>
        internal void LoadCalificaciones(List<TipoCalificacionServicio> listCalificaciones)
        {
            ObservableCollection<CalificacionUI> values = new ObservableCollection<CalificacionUI>();
            listCalificaciones.ForEach(c=> {
                // This initializer runs before the row is added or subscribed to, so its change
                // events reach no one; Calificacion stays 0, Comentario null and all stars empty.
                // Three categories give three rows in input order.
                values.Add(new CalificacionUI {
                    Titulo = c.tipo,
                    IdCalificacion = c.ID
                });
            });
            // One assignment swaps in the finished collection, so the view refreshes once instead
            // of once per row.
            Calificaciones = values;
        }

        #region NEWCHANGEERED
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Virtual, so a subclass can intercept every notification raised by these properties.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
