/*
 * Describes one partner link and enumerates link kinds under fixed numbers from 1 to 8.
 */
using System;

namespace Velnobex.Models
{
    public class SocioLinks
    {
        /// <summary>
        /// Each member has an explicit value, so reordering them keeps the numbers. The enum is
        /// Int32 while id_link is Byte, so comparing the two needs a cast.
        /// </summary>
        public enum TipoLinks : Int32
        {
            INSTAGRAM                       = 1,
            FACEBOOK                        = 2,
            TIK_TOK                         = 3,
            WEB                             = 4,
            TERMINOS_CONDICIONES            = 5,
            AVISO_PRIVACIDAD                = 6,
            POLITICAS_CANCELACION           = 7,
            RECOMPENSAS_BASES               = 8
        }

        public Byte    id_link      { get; set; }
        public String  link         { get; set; }
        public String  descripcion  { get; set; }
        public String  imgLink      { get; set; }
    }
}
