/*
 * Stores one color entry per partner and application type, with a sequence number and a color-kind
 * code.
 */
using System;
namespace Velnobex.Models
{
    public class ColoresAplicacion
    {
        public enum TipoColoresApp { PRIMARIO = 1, TEXTO = 2 ,TEXTO_BOTON=3}        

        public int ID { get; set; }
        public Guid id_Socio { get; set; }
        public int id_tipo_aplicacion { get; set; }
        public string color { get; set; }
        public int secuencia { get; set; }
        /// <summary>
        /// Stored as a byte while TipoColoresApp is int-based; its values 1 to 3 fit, but
        /// converting between them needs a cast.
        /// </summary>
        public byte id_tipo_color_app { get; set; }
    }
}
