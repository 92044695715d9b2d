/*
 * Holds the fixed list of onboarding slides, each with an image, its position and how the image is
 * aligned. The constructor fills the list through the private itemOB property by adding to the
 * existing list rather than assigning a new one. As a result, no change event is raised while the
 * slides are built.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class OnboardingViewModel : INotifyPropertyChanged
    {
        private List<Onboarding> items = new List<Onboarding>();
        /// <summary>
        /// Private wrapper over items; it raises change events under both names only when a
        /// different list instance is assigned.
        /// </summary>
        private List<Onboarding> itemOB
        {
            get => items;
            set
            {
                if (Equals(itemOB, value))
                    return;

                items = value;
                OnPropertyChanged(nameof(ItemOB));
                OnPropertyChanged(property: nameof(itemOB));
            }
        }

        public List<Onboarding> ItemOB
        {
            get => itemOB;
            set
            {
                if (Equals(ItemOB, value))
                    return;

                itemOB = value;
                OnPropertyChanged(nameof(ItemOB));
            }
        }

        /// <summary>
        /// Builds five slides with index 0 to 4, matching their list position. Only the last slide
        /// centers its image; the rest align it to the start.
        /// </summary>
        public OnboardingViewModel()
        {
            itemOB.Add(new Onboarding()
            {
                Photo = "onboarding_uno.png",
                index = 0,
                AlignImage = LayoutOptions.StartAndExpand
            });
            itemOB.Add(new Onboarding()
            {
                Photo = "Onboarding_dos_new.png",
                index = 1,
                AlignImage = LayoutOptions.StartAndExpand
            });
            itemOB.Add(new Onboarding()
            {
                Photo = "onboarding_tres.png",
                index = 2,
                AlignImage = LayoutOptions.StartAndExpand
            });
            itemOB.Add(new Onboarding()
            {
                Photo = "Onboarding_cuatro_new.png",
                index = 3,
                AlignImage = LayoutOptions.StartAndExpand
            });
            itemOB.Add(new Onboarding()
            {
                Photo = "oboarding_cinco.png",
                index = 4,
                AlignImage = LayoutOptions.CenterAndExpand
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string property = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// Data for one slide: image file, position and image alignment.
    /// </summary>
    public class Onboarding
    {
        public string Photo { get; set; }
        public int index { get; set; }
        public LayoutOptions AlignImage { get; set; }
    }
}
