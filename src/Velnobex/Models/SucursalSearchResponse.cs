/*
 * Extends Sucursal with search-result fields: tipo_filtro, coordinates, distancia, tiempo_viaje
 * and id_giroComercial. Each setter skips equal values; otherwise it stores the value and calls
 * the inherited OnPropertyChanged, so notification follows whatever that method does.
 */
using System;

namespace Velnobex.Models
{
    public class SucursalSearchResponse : Sucursal
    {
        private int _tipo_filtro;
        public int tipo_filtro
        {
            get => _tipo_filtro;
            set
            {
                if (_tipo_filtro == value)
                    return;
                _tipo_filtro = value;
                OnPropertyChanged();
            }
        }


        private decimal _latitud;
        public decimal latitud
        {
            get { return _latitud; }
            set
            {
                // decimal.Equals ignores scale, so 19.40m and 19.4m count as equal and raise
                // nothing.
                if (decimal.Equals(_latitud, value))
                    return;
                _latitud = value;
                OnPropertyChanged();
            }
        }



        private decimal _longitud;
        public decimal longitud
        {
            get { return _longitud; }
            set
            {
                if (decimal.Equals(_longitud, value))
                    return;
                _longitud = value;
                OnPropertyChanged();
            }
        }


        private double _distancia;
        public double distancia
        {
            get => _distancia;
            set
            {
                // This uses plain == on double. NaN never equals itself, so assigning NaN raises
                // the event every time, and values that differ only in their last bits count as
                // changes.
                if (_distancia == value)
                    return;
                _distancia = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// tiempo_viaje is kept as text rather than a number or TimeSpan, so any formatting is done
        /// by whoever sets it.
        /// </summary>
        private string _tiempo_viaje;
        public string tiempo_viaje
        {
            get => _tiempo_viaje;
            set
            {
                if (string.Equals(_tiempo_viaje, value, StringComparison.Ordinal))
                    return;
                _tiempo_viaje = value;
                OnPropertyChanged();
            }
        }

        private int _id_giroComercial;
        public int id_giroComercial
        {
            get => _id_giroComercial;
            set
            {
                if (_id_giroComercial == value)
                    return;
                _id_giroComercial = value;
                OnPropertyChanged();
            }
        }
    }
}
