/*
 * Holds the data shown in one chat list cell and tells bound views when its display text changes.
 * Chat identifiers, members and the last message are plain auto-properties. Only the five string
 * display properties (FotoChat, TituloChat, Mensaje, FechaMensaje, NumMensajes) raise
 * PropertyChanged, and only when the new value differs from the stored one.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class ViewCellChat : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setting FotoChat raises
        /// "FotoChat". The null-conditional invoke means nothing happens when no view is
        /// subscribed.
        /// </summary>
        void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        /// <summary>
        /// These auto-properties store values without calling OnPropertyChange.
        /// </summary>
        public bool? activo { set; get; }
        public int _ID { set; get; }
        public int? id_pedido { set; get; }
        public long? id_servicio { set; get; }
        public int? id_tipo_servicio { set; get; }
        public int id_chat { set; get; }
        public DateTime fechaCreacion { set; get; }
        public int mensajesNuevos { set; get; }
        public int id_remitente { set; get; }
        public Integrante admin { set; get; }
        public bool VisibleIndicador { set; get; }
        public List<Integrante> integrantes { set; get; }
        public Integrante repartidor { set; get; }
        public string tipoUsuario { set; get; }
        public ChatMensajesInfo ultimoMensaje { set; get; }
        public bool IsFoto { set; get; }
        /// <summary>
        /// Derived on every read, so it is always the opposite of IsFoto: IsFoto false gives IsText
        /// true.
        /// </summary>
        public bool IsText { get => !IsFoto; }
        public int ID { set; get; }

        /// <summary>
        /// The backing store is a private auto-property, not a field, but it is used the same way.
        /// </summary>
        private string fotoChat { set; get; }
        public string FotoChat
        {
            set
            {
                // String inequality compares text, so assigning equal text, or null over null,
                // raises no event.
                if (FotoChat != value)
                {
                    fotoChat = value;
                    OnPropertyChange();
                }
            }
            get
            {
                return fotoChat;
            }
        }

        private string tituloChat { set; get; }
        public string TituloChat
        {
            set
            {
                if (TituloChat != value)
                {
                    tituloChat = value;
                    OnPropertyChange();
                }
            }
            get
            {
                return tituloChat;
            }
        }

        private string mensaje { set; get; }
        public string Mensaje
        {
            set
            {
                if (Mensaje != value)
                {
                    mensaje = value;
                    OnPropertyChange();
                }
            }
            get
            {
                return mensaje;
            }
        }

        private string fechaMensaje { set; get; }
        public string FechaMensaje
        {
            set
            {
                if (FechaMensaje != value)
                {
                    fechaMensaje = value;
                    OnPropertyChange();
                }
            }
            get
            {
                return fechaMensaje;
            }
        }

        /// <summary>
        /// Kept as text apart from the integer mensajesNuevos; setting one does not update the
        /// other.
        /// </summary>
        private string numMensajes { set; get; }
        public string NumMensajes
        {
            set
            {
                if (NumMensajes != value)
                {
                    numMensajes = value;
                    OnPropertyChange();
                }
            }
            get
            {
                return numMensajes;
            }
        }
    }   
}
