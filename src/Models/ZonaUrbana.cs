/*
 * Names an urban zone and its shape. Each inner list of Poligonos is one polygon made of
 * latitude/longitude points.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ZonaUrbana
    {
        public int ID { get; set; }
        public string nombre { get; set; }
        public List<List<Coordenada>> Poligonos { get; set; }
    }

    public class Coordenada
    {
        public Double latitud { get; set; }
        public Double longitud { get; set; }
    }
}
