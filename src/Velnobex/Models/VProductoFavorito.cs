/*
 * Bindable row for one favourite product. It joins the favourite's keys with the product data a
 * list needs to show it: name, description, price, photo, rating, five star strings, comment and
 * stock flags. Every property follows the same pattern: it reads its backing field and stores
 * through the inherited SetValue with that field.
 */
using System;
using Velnobex.ViewModels;

namespace Velnobex.Models
{
    public class VProductoFavorito : BaseViewModel
    {
		/// <summary>
		/// Each backing field is declared once at the end of the class and is written only through
		/// its matching setter.
		/// </summary>
		public int ID { get => _id; set => SetValue(ref _id, value); }
		public int id_cliente { get => _idCliente; set => SetValue(ref _idCliente, value); }
		public int id_socio { get => _idSocio; set => SetValue(ref _idSocio, value); }
		public Guid id_sucursal { get => _idSucursal; set => SetValue(ref _idSucursal, value); }
		public int id_producto { get => _idProducto; set => SetValue(ref _idProducto, value); }
		public string nombre { get => _nombre; set => SetValue(ref _nombre, value); }
		public string descripcion { get => _descripcion; set => SetValue(ref _descripcion, value); }
		/// <summary>
		/// Nullable, unlike the decimal prices on the cart models, so a favourite can have no
		/// price.
		/// </summary>
		public decimal? precio { get => _precio; set => SetValue(ref _precio, value); }
		public int id_giroComercial { get => _idGiroComercial; set => SetValue(ref _idGiroComercial, value); }
		public int calificacion { get => _calificacion; set => SetValue(ref _calificacion, value); }
		public string foto { get => _foto; set => SetValue(ref _foto, value); }
		/// <summary>
		/// Five separate strings, one per star position, matching Star1 to Star5 on
		/// ProductoDetalle.
		/// </summary>
		public string star1 { get => _star1; set => SetValue(ref _star1, value); }
		public string star2 { get => _star2; set => SetValue(ref _star2, value); }
		public string star3 { get => _star3; set => SetValue(ref _star3, value); }
		public string star4 { get => _star4; set => SetValue(ref _star4, value); }
		public string star5 { get => _star5; set => SetValue(ref _star5, value); }
		public string comentario { get => _comentario; set => SetValue(ref _comentario, value); }
		/// <summary>
		/// Together with venderSinStock and sinExistencias this describes availability. Only the
		/// stored values are given here; this class does not compute them from one another.
		/// </summary>
		public int stock { get => _stock; set => SetValue(ref _stock, value); }
		public bool venderSinStock { get => _venderSinStock; set => SetValue(ref _venderSinStock, value); }
		public bool action { get => _action; set => SetValue(ref _action, value); }
		public bool sinExistencias { get => _sinExistencias; set => SetValue(ref _sinExistencias, value); }
		private int _id;
		private int _idCliente;
		private int _idSocio;
		private Guid _idSucursal;
		private int _idProducto;
		private string _nombre;
		private string _descripcion;
		private decimal? _precio;
		private int _idGiroComercial;
		private int _calificacion;
		private string _foto;
		private string _star1;
		private string _star2;
		private string _star3;
		private string _star4;
		private string _star5;
		private string _comentario;
		private int _stock;
		private bool _venderSinStock;
		private bool _action;
		private bool _sinExistencias;
	}
}
