/*
 * Lets a manually registered user replace the profile photo from the camera or gallery and uploads
 * it. TakePhoto shows an action sheet and sets takePhotoIsEnabled, and OpenCamera or OpenGalery
 * first obtain permission, then use up that flag. Camera shots and Android gallery picks go
 * through SendImage with a MediaFile, and iOS gallery picks through SendImageiOS with NativeMedia.
 * Both paths upload via ArchivosController, save the returned path with CoreController.UpdatePhoto
 * and in AppEnvironment.MiUsuario.foto, and return whether this worked. Photo, URL_PHOTO and the
 * visibility flags are bindable properties that raise PropertyChanged.
 */
using Acr.UserDialogs;
using FFImageLoading;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Services;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Velnobex.Clases.Methods;
using static Xamarin.Essentials.Permissions;

namespace Velnobex.ViewModels
{
    public class CameraVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Latest capture or Android pick. The Photo stream factory reads it later and disposes it.
        /// </summary>
        private MediaFile mediaFile;
        /// <summary>
        /// iOS gallery result, kept separately because NativeMedia returns a different type.
        /// </summary>
        private NativeMedia.MediaPickResult mediaFileiOS;
        private ImageSource photo;
        /// <summary>
        /// Set by TakePhotoAsync and cleared by the first handler that passes its permission check,
        /// so a pick runs only after the sheet was shown.
        /// </summary>
        private bool takePhotoIsEnabled;

        public ImageSource Photo
        {
            get => photo;

            set
            {
                // Reference comparison, so any new ImageSource instance raises the event.
                if (photo == value) return;

                photo = value;
                OnPropertyChanged(nameof(Photo));
            }
        }

        string urlPhoto;
        /// <summary>
        /// Storage for URL_PHOTO as well; its setter raises both names so that bindings to either
        /// one refresh.
        /// </summary>
        public string url_photo
        {
            get => urlPhoto;

            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a new value.
                if (string.Equals(urlPhoto, value, StringComparison.Ordinal))
                {
                    return;
                }
                urlPhoto = value;
                OnPropertyChanged(nameof(URL_PHOTO));
                OnPropertyChanged(nameof(url_photo));
            }
        }

        public string URL_PHOTO
        {
            get => url_photo;

            set
            {
                // Assigning url_photo already raises URL_PHOTO, so with the raise below one
                // assignment notifies URL_PHOTO twice.
                if (url_photo == value) return;

                url_photo = value;
                OnPropertyChanged(nameof(URL_PHOTO));
            }
        }


        public ICommand TakePhoto { get; set; }

        public CameraVM()
        {
            TakePhoto = new Command(TakePhotoAsync);
        }

        /// <summary>
        /// Only accounts with registroManual may change their photo; others get a warning and no
        /// sheet.
        /// </summary>
        async void TakePhotoAsync()
        {
            if (!AppEnvironment.MiUsuario.Usuario.registroManual)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Tu cuenta fue registrada a través de redes sociales, por lo tanto no es posible modificar tu foto.", Views.Popups.Type.Warning));
                return;
            }

            // Set here and used up by OpenCamera or OpenGalery.
            takePhotoIsEnabled = true;
            ActionSheetConfig ActionSheetConfigFile = new ActionSheetConfig();
            ActionSheetConfigFile.SetUseBottomSheet(true);
            ActionSheetConfigFile.Message = "Opciones";
            ActionSheetConfigFile.Title = "Escoge una opción";
            // Cancel has no action, so takePhotoIsEnabled stays true until a later choice.
            ActionSheetConfigFile.SetCancel("Cancelar", null);
            ActionSheetConfigFile.Add("Cámara", OpenCamera, "camera_icon.png");
            ActionSheetConfigFile.Add("Galería", OpenGalery, "photo_icon.png");
            // ActionSheet returns at once; the chosen option's handler runs later.
            UserDialogs.Instance.ActionSheet(ActionSheetConfigFile);

        }

        async void OpenCamera()
        {
            // RequestAsync_Fixed comes from Methods through using static. On denial the user may
            // open the app settings, and the flow ends without using up takePhotoIsEnabled.
            if (await RequestAsync_Fixed<Xamarin.Essentials.Permissions.Camera>() != PermissionStatus.Granted)
            {
                var result = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", "Entra a los permisos de la aplicación y activa la cámara.", "Ir a Configuración", "Ahora no");
                if (result)
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }
            // Without a fresh sheet selection the handler does nothing.
            if (!takePhotoIsEnabled) return;

            takePhotoIsEnabled = false;

            // Small size, cropping allowed and no metadata; the file name puts the local time in
            // ddMyyyy_HHmmss form before profilePhoto.png.
            mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Profile",
                Name = $"{DateTime.Now:ddMyyyy_HHmmss}profilePhoto.png",
                PhotoSize = PhotoSize.Small,
                CompressionQuality = 1,
                SaveMetaData = false,
                AllowCropping = true

            });
            // Null when the camera returns without a photo.
            if (mediaFile is null)
            {
                return;
            }
            // Photo changes only after the upload succeeds.
            if (await SendImage(mediaFile))
            {
                // The factory disposes mediaFile after opening its stream, so the file is not used
                // again afterwards.
                Photo = ImageSource.FromStream(() =>
                 {
                     var imageStream = mediaFile.GetStream();
                     mediaFile.Dispose();

                     return imageStream;
                 });
            }
        }

        async void OpenGalery()
        {
            PermissionStatus statusPermition;

            // iOS uses the plain Essentials request; other platforms use the RequestAsync_Fixed
            // helper.
            if (Device.RuntimePlatform == "iOS")
            {
                statusPermition = await Xamarin.Essentials.Permissions.RequestAsync<Photos>();
            }
            else
            {
                statusPermition = await RequestAsync_Fixed<Xamarin.Essentials.Permissions.Photos>();
            }
            if (statusPermition != PermissionStatus.Granted)
            {
                var result = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la galeria.", "Entra a los permisos de la aplicación y activa la galeria.", "Ir a Configuración", "Ahora no");
                if (result)
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }

            if (!takePhotoIsEnabled) return;

            takePhotoIsEnabled = false;

            // Android picks through CrossMedia; any other platform goes to the NativeMedia branch
            // below.
            if (Device.RuntimePlatform == "Android")
            {
                // Medium size, unlike the camera's Small.
                mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                });



                if (mediaFile is null)
                {
                    //se canceló..
                    return;
                }


                // validateImage looks only at the path text.
                if (await validateImage(mediaFile) == true)
                {
                    if (await SendImage(mediaFile))
                    {
                        Photo = ImageSource.FromStream(() =>
                        {
                            var imageStream = mediaFile.GetStream();
                            mediaFile.Dispose();

                            return imageStream;
                        });
                    }
                }
                else
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("El formato de la imagen es incorrecto.", Views.Popups.Type.Error));
                }


            }
            else
            {

                // Asks for at most one file, passing a type array with one default-valued entry.
                mediaFileiOS = await NativeMedia.MediaGallery.PickAsync(1, new NativeMedia.MediaFileType[1]);
                // Null Files is treated as a cancelled pick.
                if (mediaFileiOS.Files is null)
                {
                    //se canceló..
                    return;
                }

                if (await validateImageiOS(mediaFileiOS) == true)
                {
                    if ((await SendImageiOS(mediaFileiOS)))
                    {
                        // The preview loads from the server: APIService.URL, a slash, and the foto
                        // path that SendImageiOS just stored.
                        Photo = ImageSource.FromUri(new Uri(APIService.URL + "/" + AppEnvironment.MiUsuario.foto));
                    }
                }
                else
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("El formato de la imagen es incorrecto.", Views.Popups.Type.Error));
                }

            }
        }

        /// <summary>
        /// Pushes a loader, reads the image rotated for storage into a byte array, and uploads it.
        /// On success URL_PHOTO and MiUsuario.foto take the returned path. On failure the loader is
        /// removed and the Log of whichever level failed is shown.
        /// </summary>
        private async Task<bool> SendImage(MediaFile mediaFile)
        {
            var loader = Methods.Loader();

            await PopupNavigation.Instance.PushAsync(loader, true);

            DateTime now = DateTime.Now;
            // Names for the same user differ only when created in different seconds.
            string filename = now.ToString("ddMyyyy_HHmmss");

            byte[] buffer = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                await mediaFile.GetStreamWithImageRotatedForExternalStorage().CopyToAsync(memoryStream);

                buffer = memoryStream.ToByteArray();
            }


            // Upload name is user id, timestamp and suffix; for user id 42 it is
            // 42_<timestamp>_profilePhoto.png.
            var imageResponse = await ArchivosController.SendProfilePhoto(AppEnvironment.LogInCliente.MiUsuario.id_usuario + "_" + filename + "_profilePhoto.png", buffer);
            if (imageResponse.IsSuccess())
            {
                if (imageResponse.Result.IsSuccess())
                {
                    URL_PHOTO = imageResponse.Result.Result;

                    // UpdatePhoto gets the path with every '/' turned into '-', so "users/a.png"
                    // is sent as "users-a.png"; URL_PHOTO keeps the slashes.
                    await CoreController.UpdatePhoto(URL_PHOTO.Replace("/", "-"));
                    AppEnvironment.MiUsuario.foto = URL_PHOTO;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return true;
                }
                else
                {
                    //mostrar error...
                    _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(imageResponse.Result.Log, Views.Popups.Type.Error), true);
                    return false;
                }
            }
            else
            {
                //mostrar error...
                _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(imageResponse.Log, Views.Popups.Type.Error), true);
                return false;
            }
        }



        /// <summary>
        /// Copies each picked file into AppDataDirectory and uploads its bytes with the same naming
        /// as SendImage. The loop returns on the first file's upload result, so the one-file pick
        /// gives one upload, and an empty Files list returns true without uploading. Any exception
        /// removes the loader if it is still shown and shows a generic error.
        /// </summary>
        private async Task<bool> SendImageiOS(NativeMedia.MediaPickResult mediaPickResult)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);

                DateTime now = DateTime.Now;
                string filename = now.ToString("ddMyyyy_HHmmss");

                byte[] buffer = null;

                foreach (var file in mediaPickResult.Files.ToArray())
                {
                    var currPath = file.NameWithoutExtension;
                    var fileExt = file.Extension;

                    // The local copy keeps the picked name and extension.
                    var newFile = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, $"{currPath}.{fileExt}");

                    var stream = await file.OpenReadAsync();  // Returns an open System.IO.Stream that is ready for reading.
                    var myImage = File.OpenWrite(newFile);    // Opening file to write the image to.

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(memoryStream);

                        buffer = memoryStream.ToByteArray();
                    }
                    // The same buffer is written to the local copy and uploaded below.
                    await myImage.WriteAsync(buffer, 0, buffer.Length);
                    myImage.Dispose();
                    stream.Dispose();

                    ((IDisposable)file).Dispose();


                    var imageResponse = await ArchivosController.SendProfilePhoto(AppEnvironment.LogInCliente.MiUsuario.id_usuario + "_" + filename + "_profilePhoto.png", buffer);
                    if (imageResponse.IsSuccess())
                    {
                        if (imageResponse.Result.IsSuccess())
                        {
                            URL_PHOTO = imageResponse.Result.Result;

                            await CoreController.UpdatePhoto(URL_PHOTO.Replace("/", "-"));
                            AppEnvironment.MiUsuario.foto = URL_PHOTO;
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                            return true;
                        }
                        else
                        {
                            //mostrar error...
                            _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(imageResponse.Result.Log, Views.Popups.Type.Error), true);
                            return false;
                        }
                    }
                    else
                    {
                        //mostrar error...
                        _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(imageResponse.Log, Views.Popups.Type.Error), true);
                        return false;
                    }
                }
                

                return true;


            }
            catch (Exception ex)
            {
                // The loader may already have been removed before an exception, so it is removed
                // only if it is still on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
                await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog("Ocurrió un error, Inténtelo de nuevo", Views.Popups.Type.Error), true);
                return false;
            }
        }

        /// <summary>
        /// Accepts when the path contains "jpg", "jpeg" or "png" anywhere, case-sensitive:
        /// "/a/photo.JPG" fails while "/pngs/x.gif" passes. There are no awaits, so the task
        /// completes synchronously.
        /// </summary>
        private async Task<bool> validateImage(MediaFile mediaFile)
        {
            var type = mediaFile.Path.ToString();
            if (type.Contains("jpg"))
            {
                return true;
            }
            else if (type.Contains("jpeg"))
            {
                return true;
            }
            else if (type.Contains("png"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True as soon as any file's extension contains jpg, jpeg or png; an empty list gives
        /// false.
        /// </summary>
        private async Task<bool> validateImageiOS(NativeMedia.MediaPickResult mediaFile)
        {
            foreach (var file in mediaFile.Files)
            {
                var type = file.Extension;
                if (type.Contains("jpg"))
                {
                    return true;
                }
                else if (type.Contains("jpeg"))
                {
                    return true;
                }
                else if (type.Contains("png"))
                {
                    return true;
                }
            }

            return false;

        }


        #region properties
        /// <summary>
        /// VisibleMain and VisibleNoInternet wrap private properties that keep the values in the
        /// fields ending in 1 and raise notifications for both names.
        /// </summary>
        public bool VisibleMain
        {
            get => visibleMain;
            set
            {
                if (VisibleMain == value) return;

                visibleMain = value;
                OnPropertyChanged(nameof(VisibleMain));
            }
        }
        /// <summary>
        /// Starts true, so the main content shows by default; visibleNoInternet1 starts false.
        /// </summary>
        bool visibleMain1 = true;
        private bool visibleMain
        {
            get
            {
                return visibleMain1;
            }
            set
            {
                if (visibleMain1 == value) return;
                visibleMain1 = value;
                OnPropertyChanged(nameof(VisibleMain));
                OnPropertyChanged(nameof(visibleMain));
            }
        }

        bool visibleNoInternet1;
        private bool visibleNoInternet
        {
            get
            {
                return visibleNoInternet1;
            }
            set
            {
                if (visibleNoInternet1 == value) return;
                visibleNoInternet1 = value;
                OnPropertyChanged(nameof(VisibleNoInternet));
                OnPropertyChanged(nameof(visibleNoInternet));
            }
        }
        public bool VisibleNoInternet
        {
            get => visibleNoInternet;
            set
            {
                if (VisibleNoInternet == value) return;

                visibleNoInternet = value;
                OnPropertyChanged(nameof(VisibleNoInternet));
            }
        }


        #endregion
        #region OnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when it is called without an argument.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }

}
