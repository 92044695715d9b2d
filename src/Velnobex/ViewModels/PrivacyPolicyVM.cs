/*
 * Lists support links fetched from the server and opens the tapped one in the browser. The
 * constructor starts GetLinks without awaiting it and sets LinkCommand. Links stays null until the
 * request succeeds, and remains null if it fails or throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;

namespace Velnobex.ViewModels
{
    /// <summary>
    /// OnPropertyChanged comes from BindableObject, so no event of its own is declared.
    /// </summary>
    public class PrivacyPolicyVM : BindableObject
    {
        private ObservableCollection<SocioLinks> urlSoporte;

        public ObservableCollection<SocioLinks> Links
        {
            get => urlSoporte;
            set
            {
                if (Equals(Links, value))
                    return;

                urlSoporte = value;
                OnPropertyChanged();
            }
        }

        private ICommand linkCommand;

        public ICommand LinkCommand
        {
            get => linkCommand;
            set
            {
                if (Equals(linkCommand, value))
                    return;

                linkCommand = value;
                OnPropertyChanged();
            }
        }

        public PrivacyPolicyVM()
        {
            GetLinks();
            LinkCommand = new Command(ClickEvent);
        }

        /// <summary>
        /// Ignores a parameter that is not a SocioLinks or whose link is blank.
        /// </summary>
        private async void ClickEvent(object param)
        {
            if (param is SocioLinks socioLinks)            
                if (!string.IsNullOrWhiteSpace(socioLinks.link))
                    await Utils.OpenBrowser(url: socioLinks.link);            
        }

        private async void GetLinks()
        {
            try
            {
                // Both the outer call and the inner reply must report success before anything is
                // published.
                var result = await InformacionController.GetLinks(2);
                if (result.IsSuccess() &&
                    result.Result.IsSuccess())
                {
                    var socioLinks = result.Result.Result;
                    socioLinks.RemoveAll(x => string.IsNullOrWhiteSpace(x.link));
                    // Entries with id_link 8 are dropped along with blank links before the list is
                    // published.
                    socioLinks.RemoveAll(x => x.id_link == 8);

                    Links = new ObservableCollection<SocioLinks>(socioLinks);
                }
            }
            catch (Exception) { }
        }
    }
}
