/*
 * Plain container exposing one settable list of map positions.
 */
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;

namespace Velnobex.Views.Popups
{
    public class AreasCobertura
    {
        public AreasCobertura()
        {
        }

        public List<Position> Poligonos { get; set; }
    }
}
