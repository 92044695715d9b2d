/*
 * Holds four tutorial pages, each an animation file name and a 1-based index, in ItemOB for
 * binding, and raises INotifyPropertyChanged itself.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;

using Velnobex.Clases;
using Xamarin.Essentials;
using Velnobex.Views;
using Acr.UserDialogs;
using Velnobex.Controller;

namespace Velnobex.ViewModels.Redesign
{
    public class TutorialV4ViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Pages are added in index order, 1 to 4, to the list made by the field initializer; the
        /// additions raise no notifications.
        /// </summary>
        public TutorialV4ViewModel()
        {
            ItemOB.Add(new Tuto { animation="animTuto1.json", index = 1});
            ItemOB.Add(new Tuto { animation = "AnimTuto2.json", index = 2 });
            ItemOB.Add(new Tuto { animation = "animTuto3N.json", index = 3 });
            ItemOB.Add(new Tuto { animation = "animTuto4.json", index = 4 });

        }

        List<Tuto> itemOBValue = new List<Tuto>();

        /// <summary>
        /// Assigning it notifies under both the public and private names.
        /// </summary>
        List<Tuto> itemOB
        {
            get => itemOBValue;
            set
            {
                if (object.Equals(this.itemOB, value)) return;

                itemOBValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ItemOB)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(itemOB)));
            }
        }


        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            var changed = PropertyChanged;
            changed?.Invoke(this, eventArgs);
        }
        public List<Tuto> ItemOB { get => itemOB; set
            {
                if (object.Equals(this.ItemOB, value)) return;

                itemOB = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ItemOB)));
            } }
    
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// One tutorial page: its animation file name and its position.
        /// </summary>
        public class Tuto
        {
            public string animation { get; set; }
            public int index { get; set; }
        }

    }
}
