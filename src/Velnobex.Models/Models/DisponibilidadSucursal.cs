/*
 * Nests two shapes: a point with latitude, longitude and partner id, and a status flag with start
 * and end DateTime values. The outer class holds no data of its own.
 */
using System;
namespace Velnobex.Models
{
    public class DisponibilidadSucursal
    {
        public DisponibilidadSucursal()
        {
        }

        public class DisponibilidadHorarioSucursal
        {            
            public double latitud { get; set; }
            public double longitud { get; set; }
            public Guid idSocio { get; set; }
        }

        public class DisponibilidadHorarioSucursalV2
        {
            public bool status { get; set; }
            public DateTime horaInicio { get; set; }
            public DateTime horaFin { get; set; }


        }

    }
}
