/*
 * Taxi position records: Posicion is a stored reading with its own id, user and required
 * timestamp, while PosicionSend carries only service, status, coordinates and an optional time.
 */
using System;

namespace Velnobex.Models
{
    public class PosicionesTaxi
    {
        public class Posicion
        {
            public int id { get; set; }
            public int id_servicio { get; set; }
            public int id_estatus { get; set; }
            public double latitud { get; set; }
            public double longitud { get; set; }
            public DateTime fecha { get; set; }
            public int id_usuario { get; set; }
        }

        public class PosicionSend
        {
            public int id_servicio { get; set; }
            public int id_estatus { get; set; }
            public double latitud { get; set; }
            public double longitud { get; set; }
            /// <summary>
            /// Nullable, so a position can be sent without a timestamp.
            /// </summary>
            public DateTime? fecha { get; set; }
        }
    }
}
