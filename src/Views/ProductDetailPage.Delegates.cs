/*
 * Part of the product detail popup page: it declares two callback delegate types and two helpers,
 * one that queues a snapshot of a complement for deletion and one that tests whether a cart line
 * belongs to the product shown.
 */
using ConektaSDK.Resources.Models.Orders;
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.FacebookClient.Abstractions;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views {
    public partial class ProductDetailPage : PopupPage {

        public delegate void UpdateProduct (Producto producto);
        public delegate void EditProducto(string idProducto, decimal newPrecio);

        /// <summary>
        /// Queues a new Complemento with the same field values, so later edits to com's fields do
        /// not change the queued entry.
        /// </summary>
        void CopyComplementToDelete(Complemento com) {
            Complemento nuevo = new Complemento {
                ID = com.ID,
                id_carrito = com.id_carrito,
                id_complemento = com.id_complemento,
                id_complemento_resp = com.id_complemento_resp,
                id_producto = com.id_producto,
                nombre = com.nombre,
                descripcion = com.descripcion,
                costo = com.costo,
                eliminar = com.eliminar,
                nuevo = com.nuevo
            };
            complementsToDelete.Add(nuevo);
        }
        /// <summary>
        /// Matches only on id_producto, so _productoDetalle must be set before this predicate runs.
        /// </summary>
        bool MatchesProductDetail(CarritoDetalle det) {
            return (det.id_producto == _productoDetalle.id_producto);
        }
    }
}
