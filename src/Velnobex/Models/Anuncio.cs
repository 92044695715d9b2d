/*
 * Advertisement with title, subtitle, description, validity text and a list of banners, each
 * holding one image string.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class Anuncio
    {
        public string TituloAnuncio { get; set; }
        public string SubtituloAnuncio { get; set; }
        /// <summary>
        /// True when the subtitle is neither null nor empty. It is recomputed on each read.
        /// </summary>
        public bool HasSubtitleAnuncio => !string.IsNullOrEmpty(SubtituloAnuncio);
        public string DescripcionAnuncio { get; set; }
        public string VigenciaAnuncio { get; set; }
        public List<AnuncioBanner> Banners { get; set; }
    }

    public class AnuncioBanner
    {
        public string imagenAnuncio { get; set; }
    }
}
