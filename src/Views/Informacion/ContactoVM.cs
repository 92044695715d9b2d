/*
 * Backs a contact screen. It fetches social links and a support contact for the customer's
 * address, and exposes commands that open a link in the browser or start a chat with that contact.
 * The constructor starts both loads without awaiting them, so the links and the contact arrive
 * later and reach the view through BindableObject notifications. The email row shows only when a
 * non-blank address is available.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms.OpenWhatsApp;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Models;
using Xamarin.Forms;
namespace Velnobex.ViewModels;

public class ContactoVM : BindableObject
{
    #region Data
    public ICommand OpenLink {
        get => _openLink;
        set
        {
            if (object.Equals(_openLink, value)) return;
            _openLink = value;
            OnPropertyChanged();
        }
    }
    public ICommand OpenWhatsAppCommand {
        get => _openWhatsappCommand;
        set
        {
            if (object.Equals(_openWhatsappCommand, value)) return;
            _openWhatsappCommand = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Backed by the UrlSoporte field. ObservableCollection does not override Equals, so the check
    /// only skips assigning the same instance.
    /// </summary>
    public ObservableCollection<SocioLinks> Links
    {
        get => UrlSoporte;
        set
        {
            if (object.Equals(Links, value)) return;
            UrlSoporte = value;
            OnPropertyChanged();
        }
    }
    public bool ConocenosVisible
    {
        get => conocenosVisible;
        set
        {
            if (conocenosVisible == value) return;
            conocenosVisible = value;
            OnPropertyChanged();
        }
    }
    public bool CorreoVisible
    {
        get => correoVisible;
        set
        {
            if (correoVisible == value) return;
            correoVisible = value;
            OnPropertyChanged();
        }
    }

    public string Correo
    {
        get => correo;
        set
        {
            if (string.Equals(correo, value)) return;
            correo = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<SocioLinks> UrlSoporte;
    private ICommand _openLink;
    private ICommand _openWhatsappCommand;
    private bool conocenosVisible = false;
    private bool openWhatsAppAction = false;
    private ContactoSoporte _contacto;
    private bool correoVisible;
    private string correo;
    private bool isOpening;
    #endregion

    public ContactoVM(DireccionCliente direccion)
    {
        // Both loaders are async void and return at their first await, so the commands below are
        // assigned before either request finishes.
        GetLinks();
        GetContactList(direccion);
        OpenLink = new Command(LinkClick);
        OpenWhatsAppCommand = new Command(OpenWhatsApp);
        Correo = AppEnvironment.SocioInfo?.correo;
        CorreoVisible = !string.IsNullOrWhiteSpace(Correo);

    }

    private async void GetContactList(DireccionCliente direccion)
    {
        try
        {
            // direccion must not be null, and its latitude and longitude are cast to double.
            // Success is checked on both the outer call and the inner result before the list is
            // read.
            var contacto = await InformacionController.GetContactos((double)direccion.latitud, (double)direccion.longitud);
            if (contacto.IsSuccess() && contacto.Result.IsSuccess())
            {
                var lst = contacto.Result.Result;
                // Find returns the first contact of type 2, or null when none exists. A null
                // contact, which any exception also leaves, makes OpenWhatsApp do nothing.
                _contacto = lst.Find(x => x.id_SoporteTipoContacto == 2);
            }


        }
        catch (Exception)
        {
        }
    }

    private void OpenWhatsApp()
    {
        if (_contacto == null) return;
        try
        {
            // Ignores a second tap while a chat is being opened; the flag is reset both on success
            // and in the catch.
            if (!openWhatsAppAction)
            {
                openWhatsAppAction = true;
                var msg = "Hola soy " + AppEnvironment.LogInCliente.MiUsuario.Usuario.nombre + ", tengo problemas con mi cuenta, me pueden ayudar";

                if (Device.RuntimePlatform == Device.iOS)
                {
                    var decode = Uri.UnescapeDataString(msg);
                    // On iOS the message is percent-encoded before it is passed on, e.g. a space
                    // becomes %20.
                    msg = Uri.EscapeDataString(msg);

                }

                // The chat target is the prefix and the number joined as strings.
                Chat.Open(_contacto.prefijo + _contacto.numero, msg);
                openWhatsAppAction = false;
            }
        }
        catch (Exception e)
        {
            CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "CodeSecurityV2.xaml.cs", "GoToWhatsApp_Tapped"));
            openWhatsAppAction = false;
        }

    }

    private async void LinkClick(object param)
    {

        // Taps are ignored while the browser is opening, and a param that is not a SocioLinks or
        // has a blank link does nothing.
        if (isOpening) return;
        if (param is SocioLinks link)
        {
            if (string.IsNullOrWhiteSpace(link.link)) return;
            isOpening = true;
            var b = await Utils.OpenBrowser(link.link);
            isOpening = false;
        }
    }
    private async void GetLinks()
    {
        try
        {

            var links = await InformacionController.GetLinks(1);
            if (links.IsSuccess() && links.Result.IsSuccess())
            {
                // Each server link takes its icon from the local table by id_link; a link whose id
                // has no entry there keeps its own imgLink.
                var baseLinks = GetAllSocialLinks();
                var lst = links.Result.Result;
                lst.ForEach(x =>
                                {
                                    var baseLink = baseLinks.Find(y => y.id_link == x.id_link);
                                    if (baseLink != null)
                                    {
                                        x.imgLink = baseLink.imgLink;
                                    }
                                });
                // Blank links are dropped before display, e.g. ids 2 and 7 with 7 blank leave one
                // link, so ConocenosVisible is true.
                lst.RemoveAll(x => string.IsNullOrWhiteSpace(x.link));
                Links = new ObservableCollection<SocioLinks>(lst);
                ConocenosVisible = Links.Count > 0;
            }
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Builds a new list on each call that maps ids 1 to 4 to icon sources: three are embedded SVG
    /// resource paths and one is a plain file name.
    /// </summary>
    public static List<SocioLinks> GetAllSocialLinks()
    {
        return new List<SocioLinks>(){
            new SocioLinks{
                id_link =1,
                imgLink ="Intsagram.png",
            },
            new SocioLinks{
                id_link =2,
                imgLink ="resource://Velnobex.Svg.facebook2.svg",
            },
            new SocioLinks{
                id_link =3,
                imgLink ="resource://Velnobex.Svg.tiktok.svg",
            },
            new SocioLinks{
                id_link =4,
                imgLink ="resource://Velnobex.Svg.webSite.svg",
            },
        };
    }
}
