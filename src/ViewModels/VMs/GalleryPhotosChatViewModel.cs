/*
 * Loads the images of one chat, turns each stored photo name into a full address, and picks the
 * image the user tapped as the starting one. The view binds to PhotoChats and Current, and each
 * setter raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PropertyChanged;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZXing.Aztec.Internal;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class GalleryPhotosChatViewModel : INotifyPropertyChanged
    {
        List<PhotoChats> photoChats { get; set; } = new List<PhotoChats>();
        public List<PhotoChats> PhotoChats
        {
            get { return photoChats; }
            set
            {
                // object.Equals on a List compares references, so assigning the same list again,
                // even after changing its items, raises no notification.
                if (object.Equals(PhotoChats, value)) return;
                photoChats = value;
                OnPropertyChanged();
            }
        }
        PhotoChats current { get; set; }
        public PhotoChats Current
        {
            get { return current; }
            set
            {
                if (object.Equals(Current, value)) return;
                current = value;
                OnPropertyChanged();
            }
        }
        public GalleryPhotosChatViewModel(int id_chat, int idMessage)
        {
            try
            {
                var infoFiltrada = DAO.ChatImagesDAO.Instance.Collection.FindAll().Where(x => x.idChat == id_chat).ToList(); //Filtro las imagenes del chat
                infoFiltrada.ForEach(x => //Para cada una le actualizo la url
                {
                    // Joins with a slash, so a URL "U" and a photo "p.jpg" give "U/p.jpg"; running
                    // this twice on the same object would prefix it twice.
                    x.Photo = Services.APIService.URL + "/" + x.Photo;
                });
                PhotoChats = infoFiltrada; // Igualo las imagenes del chat
                // Find returns the first image whose idMessage matches, or null when none does.
                Current = PhotoChats.Find(x => x.idMessage == idMessage); // Busco la imagen a la que se le dio tap para abrir la gallery
            }
            catch (Exception)
            {

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string property = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
