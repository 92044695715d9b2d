/*
 * Turns a shipment record or a favor record into display text for a summary screen: a page title,
 * origin and destination address lines, who provides and who receives, comments and a product
 * list. LoadInfoEnvio and LoadInfoFavor each set the text properties first and then replace the
 * product list. Only the Productos setter raises PropertyChanged here, through OnPropertyChanged1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using PropertyChanged;
using Rg.Plugins.Popup.Services;
using Velnobex.Models;
using Xamarin.Forms;
using static Velnobex.ViewModels.ProductsFavorViewModel;

namespace Velnobex.ViewModels.Favors
{
    public class ResumeFavorViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// The backing list starts empty, so a binding that reads Productos before any load gets an
        /// empty list rather than null.
        /// </summary>
        List<ProductoFavor> productos { get; set; } = new List<ProductoFavor>();
        /// <summary>
        /// Assigning a new list is what notifies the view, because adding items to the current list
        /// raises no event.
        /// </summary>
        public List<ProductoFavor> Productos { get => productos; set { productos = value; OnPropertyChanged1(); } }
        public string DireccionOrigen { get; set; }
        public string DireccionDestino { get; set; }
        public string InfoQuienProporciona { get; set; }
        public string InfoQuienRecibe { get; set; }
        public string TituloPagina { get; set; }
        public string Comentarios { get; set; }

        public ResumeFavorViewModel()
        {
        }

        /// <summary>
        /// Builds one ProductoFavor per favor article and then swaps the whole list in.
        /// </summary>
        public void LoadProductsListFavor(List<ArticuloFavorRegistro> articulos)
        {
            List<ProductoFavor> prod = new List<ProductoFavor>();
            articulos.ForEach(a =>
            {
                // Without photo bytes the image source is an empty string and the icon is shown.
                // With bytes, the stream factory opens a new MemoryStream each time the image is
                // read, and the image is shown. A quantity of 3 is displayed as "(3)".
                prod.Add(new ProductoFavor
                {
                    FotoSource = a.fotoByte is null ? "": ImageSource.FromStream(() => { return new MemoryStream(a.fotoByte); }),
                    Nombre = a.nombre,
                    VisibleIcon = a.fotoByte is null,
                    VisibleImage = a.fotoByte is not null,                    
                    cantidadUI =String.Format("({0})", a.cantidad)
                });
            });
            Productos = prod;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the Productos setter raises
        /// the event for "Productos".
        /// </summary>
        protected virtual void OnPropertyChanged1([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void LoadInfoEnvio(EnvioClienteRegistro envioClienteRegistro)
        {
            string recibe, proporciona, infoRecibe, infoProporciona;
            // Street, exterior number and neighbourhood are joined with single spaces, so "A", "5"
            // and "B" give "A 5 B". A null part becomes empty text, which leaves two spaces
            // together.
            var DireccionOrigen = envioClienteRegistro.DireccionOrigen.calle + " " + envioClienteRegistro.DireccionOrigen.numeroExterior + " " + envioClienteRegistro.DireccionOrigen.colonia;
            var DireccionDestino = envioClienteRegistro.DireccionDestino.calle + " " + envioClienteRegistro.DireccionDestino.numeroExterior + " " + envioClienteRegistro.DireccionDestino.colonia;
            // A person of type 3 is shown by name only, or by empty text when the name is null.
            if (envioClienteRegistro.ClienteProporciona.id_tipo_persona.Equals(3))
            {
                proporciona = envioClienteRegistro.ClienteProporciona.id_tipo_persona.Equals(3) ? "Propietario" : envioClienteRegistro.ClienteProporciona.parentesco;
                infoProporciona = envioClienteRegistro.ClienteProporciona.nombre ?? "";
            }
            else
            {
                // Type 1 is labelled "Yo", and any other type uses its parentesco. The label is
                // then appended after a slash, so name "N" with type 1 gives "N/Yo".
                proporciona = envioClienteRegistro.ClienteProporciona.id_tipo_persona.Equals(1) ? "Yo" : envioClienteRegistro.ClienteProporciona.parentesco;
                infoProporciona = envioClienteRegistro.ClienteProporciona.nombre + "/" + proporciona;                
            }
            if (envioClienteRegistro.ClienteRecibe.id_tipo_persona.Equals(3))
            {
                recibe = envioClienteRegistro.ClienteRecibe.id_tipo_persona.Equals(3) ? "Propietario" : envioClienteRegistro.ClienteProporciona.parentesco;
                infoRecibe = envioClienteRegistro.ClienteRecibe.nombre ?? "";
            }
            else
            {
                recibe = envioClienteRegistro.ClienteRecibe.id_tipo_persona.Equals(1) ? "Yo" : envioClienteRegistro.ClienteRecibe.parentesco;
                infoRecibe = envioClienteRegistro.ClienteRecibe.nombre + "/" + recibe;
            }
            Comentarios = envioClienteRegistro.comentario;
            InfoQuienProporciona = infoProporciona;
            InfoQuienRecibe = infoRecibe;
            // The locals have the same names as the properties, so this. is needed to write to the
            // properties.
            this.DireccionOrigen = DireccionOrigen;
            this.DireccionDestino = DireccionDestino;
            TituloPagina = "Resumen de tu envío";
            LoadProductosEnvio(envioClienteRegistro.Articulos);
        }

        /// <summary>
        /// Shipment articles supply only a name, so photo, visibility and quantity keep
        /// ProductoFavor's defaults.
        /// </summary>
        private void LoadProductosEnvio(List<ArticuloRegistro> articulos)
        {
            List<ProductoFavor> prod = new List<ProductoFavor>();
            articulos.ForEach(a =>
            {
                prod.Add(new ProductoFavor
                {
                    Nombre = a.nombre
                });
            });
            Productos = prod;
        }

        /// <summary>
        /// Sets the addresses, the title and the products, but leaves Comentarios and the provider
        /// and receiver text as they were.
        /// </summary>
        internal void LoadInfoFavor(FavorClienteRegistro favorClienteRegistro)
        {
            var DireccionOrigen = favorClienteRegistro.DireccionOrigen.calle + " " + favorClienteRegistro.DireccionOrigen.numeroExterior + " " + favorClienteRegistro.DireccionOrigen.colonia;
            var DireccionDestino = favorClienteRegistro.DireccionDestino.calle + " " + favorClienteRegistro.DireccionDestino.numeroExterior + " " + favorClienteRegistro.DireccionDestino.colonia;
            
            this.DireccionOrigen = DireccionOrigen;
            this.DireccionDestino = DireccionDestino;
            TituloPagina = "Resumen de tu favor";
            LoadProductsListFavor(favorClienteRegistro.Articulos);
        }
    }
}
