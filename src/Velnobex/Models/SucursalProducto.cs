/*
 * Bindable product item. Every public property keeps a private backing value and raises
 * PropertyChanged only when the assigned value differs from the stored one, so views refresh only
 * on real changes. Two public properties have private companions, iconFavorito with icon and
 * IsAvailable with isAvailable, so a change announces both names. ColorAvailable, textLabel and
 * HasImage start with non-default values rather than zero, null or false. OnPropertyChanged is
 * private, so a subclass cannot raise the event itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.ViewModels;

namespace Velnobex.Models
{
    public class SucursalProducto : INotifyPropertyChanged
    {

        private int _ID;
        public int ID
        {
            get => _ID;
            set
            {
                // The equality guard before each assignment is what suppresses redundant
                // notifications. Without it, every assignment, even of the current value, would
                // raise PropertyChanged and refresh bound views.
                if (_ID == value)
                    return;
                _ID = value;
                OnPropertyChanged();
            }
        }
        private Guid _id_sucursal;
        public Guid id_sucursal
        {
            get => _id_sucursal;
            set
            {
                if (_id_sucursal == value)
                    return;
                _id_sucursal = value;
                OnPropertyChanged();
            }
        }
        private string _idProducto;
        public string idProducto
        {
            get => _idProducto;
            set
            {
                // The comparison is ordinal and case-sensitive. string.Equals treats two nulls as
                // equal but null and an empty string as different, so switching between null and
                // empty raises the event.
                if (string.Equals(_idProducto, value, StringComparison.Ordinal))
                    return;
                _idProducto = value;
                OnPropertyChanged();
            }
        }
        private int _id_socio;
        public int id_socio
        {
            get => _id_socio;
            set
            {
                if (_id_socio == value)
                    return;
                _id_socio = value;
                OnPropertyChanged();
            }
        }
        private string _nombre;
        public string nombre
        {
            get => _nombre;
            set
            {
                if (string.Equals(_nombre, value, StringComparison.Ordinal))
                    return;
                _nombre = value;
                OnPropertyChanged();
            }
        }
        private string _descripcion;
        public string descripcion
        {
            get => _descripcion;
            set
            {
                if (string.Equals(_descripcion, value, StringComparison.Ordinal))
                    return;
                _descripcion = value;
                OnPropertyChanged();
            }
        }
        private int _id_categoria;
        public int id_categoria
        {
            get => _id_categoria;
            set
            {
                if (_id_categoria == value)
                    return;
                _id_categoria = value;
                OnPropertyChanged();
            }
        }
        private decimal _precio;
        public decimal precio
        {
            get => _precio;
            set
            {
                // decimal.Equals compares numeric value and ignores scale, so changing 5.0m to
                // 5.00m is no change and raises nothing.
                if (decimal.Equals(_precio, value))
                    return;
                _precio = value;
                OnPropertyChanged();
            }
        }
        private int _stock;
        public int stock
        {
            get => _stock;
            set
            {
                if (_stock == value)
                    return;
                _stock = value;
                OnPropertyChanged();
            }
        }
        private int _calificacion;
        public int calificacion
        {
            get => _calificacion;
            set
            {
                if (_calificacion == value)
                    return;
                _calificacion = value;
                OnPropertyChanged();
            }
        }
        private string _foto;
        public string foto
        {
            get => _foto;
            set
            {
                if (string.Equals(_foto, value, StringComparison.Ordinal))
                    return;
                _foto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// For a List, Equals falls back to reference equality. Assigning a new list with the same
        /// items still raises the event, but adding to or removing from the current list in place
        /// raises nothing, so the view is not told.
        /// </summary>
        private List<Icon> _stars;
        public List<Icon> Stars
        {
            get => _stars;
            set
            {
                if (Equals(_stars, value))
                    return;
                _stars = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// sinExistencias is stored independently. No setter here derives it from stock or
        /// venderSinStock, so callers must keep them consistent.
        /// </summary>
        private bool _sinExistencias;
        public bool sinExistencias
        {
            get => _sinExistencias;
            set
            {
                if (_sinExistencias == value)
                    return;
                _sinExistencias = value;
                OnPropertyChanged();
            }
        }

        private bool _action;
        public bool action
        {
            get => _action;
            set
            {
                if (_action == value)
                    return;
                _action = value;
                OnPropertyChanged();
            }
        }

        private bool _venderSinStock;
        public bool venderSinStock
        {
            get => _venderSinStock;
            set
            {
                if (_venderSinStock == value)
                    return;
                _venderSinStock = value;
                OnPropertyChanged();
            }
        }

        private string _comentario;
        public string comentario
        {
            get => _comentario;
            set
            {
                if (string.Equals(_comentario, value, StringComparison.Ordinal))
                    return;
                _comentario = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Public face of the private icon property. The getter reads icon, so both names always
        /// share one value.
        /// </summary>
        public string iconFavorito
        {
            get => icon;
            set
            {
                // Setting a new value raises three notifications in order: icon's setter raises
                // iconFavorito and then icon, and this setter then raises iconFavorito again.
                // Setting the same value raises none.
                if (string.Equals(iconFavorito, value, StringComparison.Ordinal))
                    return;
                icon = value;
                OnPropertyChanged();
            }

        }
        private bool _esFavorito;
        public bool esFavorito
        {
            get => _esFavorito;
            set
            {
                if (_esFavorito == value)
                    return;
                _esFavorito = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private backing property. It raises iconFavorito first, so bindings to the public name
        /// are told even when the change comes through this path.
        /// </summary>
        private string _icon;
        private string icon
        {
            get => _icon;
            set
            {
                if (string.Equals(_icon, value, StringComparison.Ordinal))
                    return;
                _icon = value;
                OnPropertyChanged(nameof(iconFavorito));
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Raises both spellings, isAvailable and then IsAvailable, so bindings to either name
        /// refresh.
        /// </summary>
        private bool _isAvailable;
        public bool IsAvailable
        {
            get => _isAvailable;
            set
            {
                if (_isAvailable == value)
                    return;
                _isAvailable = value;
                OnPropertyChanged(nameof(isAvailable));
                OnPropertyChanged(nameof(IsAvailable));
            }
        }
        /// <summary>
        /// Private alias of IsAvailable with no field of its own. Setting it to a new value raises
        /// isAvailable, then IsAvailable, then isAvailable again.
        /// </summary>
        private bool isAvailable
        {
            get => IsAvailable;
            set
            {
                if (isAvailable == value)
                    return;
                IsAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 1 (decimal.One) rather than 0. Nothing in this class changes it when
        /// IsAvailable changes.
        /// </summary>
        private decimal _colorAvailable = decimal.One;
        public decimal ColorAvailable
        {
            get => _colorAvailable;
            set
            {
                if (decimal.Equals(_colorAvailable, value))
                    return;
                _colorAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The label text starts preset rather than null and stays that way unless a caller sets
        /// it. No setter ties it to availability.
        /// </summary>
        private string _textLabel = "Producto agotado.";
        public string textLabel
        {
            get => _textLabel;
            set
            {
                if (string.Equals(_textLabel, value, StringComparison.Ordinal))
                    return;
                _textLabel = value;
                OnPropertyChanged();
            }
        }

        private bool _disponible;
        public bool disponible
        {
            get => _disponible;
            set
            {
                if (_disponible == value)
                    return;
                _disponible = value;
                OnPropertyChanged();
            }
        }

        

        /// <summary>
        /// HasImage starts true, so a new item reports having an image before foto is set. Nothing
        /// in this class checks foto.
        /// </summary>
        private bool _hasImage = true;
        public bool HasImage
        {
            get => _hasImage;
            set
            {
                if (_hasImage == value)
                    return;
                _hasImage = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Private, unlike the protected version in SucursalCategoria and TabOption, so only this
        /// class can raise the event. CallerMemberName supplies the property name when none is
        /// passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
