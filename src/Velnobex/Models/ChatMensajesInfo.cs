/*
 * Chat message as read: IDs, text, creation time, sender type, name, business and photo, optional
 * double coordinates, attached files and display fields. ChatMensajeArchivo holds one file URL.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Velnobex.Models
{
    public class ChatMensajesInfo
    {
        public int ID { get; set; }
        public int id_chat { get; set; }
        public int id_remitente { get; set; }
        public string mensaje { get; set; }
        public DateTime fechaCreacion { get; set; }
        public string tipoUsuarioRemitente { get; set; }
        public string nombreRemitente { get; set; }
        public string nombreNegocio { get; set; }
        public string fotoRemitente { get; set; }
        public double? latitud { get; set; }
        public double? longitud { get; set; }
        public List<ChatMensajeArchivo> files { get; set; }
        public string user { get; set; }
        public string file { get; set; }
        /// <summary>
        /// IsPhoto, IsPosition and textDecoration are plain settable values. They are not derived
        /// from files or coordinates, so whatever fills the message must set them.
        /// </summary>
        public bool IsPhoto { get; set; }
        public bool IsPosition { get; set; }
        public TextDecorations textDecoration { get; set; }
    }

    public class ChatMensajeArchivo
    {
        public string fileUrl { get; set; }
    }
}
