/*
 * Holds the service rating categories a user scores, each with five star icons. LoadCalificaciones
 * turns incoming category records into CalificacionUI items and replaces the whole collection at
 * once. Bindings therefore get one Calificaciones change instead of one per item. Each item starts
 * with all five stars set to the StarEmpty application resource. Only the star strings raise
 * change notifications; title, id, rating and comment are plain properties.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Velnobex.Models.Calificaciones;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Velnobex.ViewModels.Taxi
{
    public class RateTaxiViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<CalificacionUI> calificaciones { get; set; } = new ObservableCollection<CalificacionUI>();
        public ObservableCollection<CalificacionUI> Calificaciones
        {
            get { return calificaciones; }
            set
            {
                // ObservableCollection does not override Equals, so only assigning a different
                // instance (or null versus non-null) raises the change.
                if (Equals(Calificaciones, value))
                {
                    return;
                }
                else
                {
                    calificaciones = value;
                    OnPropertyChanged();
                };
            }
        }

        public RateTaxiViewModel()
        {
        }

        /// <summary>
        /// Maps each record's tipo to Titulo and ID to IdCalificacion, in list order; Calificacion
        /// starts at 0 and Comentario at null. An empty list still produces a new, empty collection
        /// and so a notification. A null list throws NullReferenceException at ForEach.
        /// </summary>
        internal void LoadCalificaciones(List<TipoCalificacionServicio> listCalificaciones)
        {
            ObservableCollection<CalificacionUI> calificaciones = new ObservableCollection<CalificacionUI>();
            listCalificaciones.ForEach(c =>
            {
                calificaciones.Add(new CalificacionUI
                {
                    Titulo = c.tipo,
                    IdCalificacion = c.ID,
                });
            });
            Calificaciones = calificaciones;
        }

        public class CalificacionUI : INotifyPropertyChanged
        {
            /// <summary>
            /// These four are plain auto-properties: writing Calificacion or Comentario raises no
            /// PropertyChanged, so views bound to them are not refreshed by such writes.
            /// </summary>
            public string Titulo { get; set; }
            public int IdCalificacion { get; set; }
            public int Calificacion { get; set; }
            public string Comentario { get; set; }
            public string Star1
            {
                get => star1;
                set
                {
                    // The ordinal comparison means setting the same icon string again fires no
                    // second notification; the same holds for Star2 to Star5.
                    if(String.Equals(Star1, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    else
                    {
                        star1 = value;
                        OnPropertyChanged();
                    }
                }
            }

            public string Star2
            {
                get => star2;
                set
                {
                    if (String.Equals(Star2, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    else
                    {
                        star2 = value;
                        OnPropertyChanged();
                    }
                }
            }

            public string Star3
            {
                get => star3;
                set
                {
                    if (String.Equals(Star3, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    else
                    {
                        star3 = value;
                        OnPropertyChanged();
                    }
                }
            }

            public string Star4
            {
                get => star4;
                set
                {
                    if (String.Equals(Star4, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    else
                    {
                        star4 = value;
                        OnPropertyChanged();
                    }
                }
            }

            public string Star5
            {
                get => star5;
                set
                {
                    if (String.Equals(Star5, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    else
                    {
                        star5 = value;
                        OnPropertyChanged();
                    }
                }
            }

            /// <summary>
            /// Read when each item is constructed, so Application.Current must exist and hold a
            /// StarEmpty entry. That entry must be a string, or the cast throws
            /// InvalidCastException.
            /// </summary>
            string star1 { get; set; } = (string)Application.Current.Resources["StarEmpty"];
            string star2 { get; set; } = (string)Application.Current.Resources["StarEmpty"];
            string star3 { get; set; } = (string)Application.Current.Resources["StarEmpty"];
            string star4 { get; set; } = (string)Application.Current.Resources["StarEmpty"];
            string star5 { get; set; } = (string)Application.Current.Resources["StarEmpty"];
            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
