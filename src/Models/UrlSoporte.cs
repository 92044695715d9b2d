/*
 * Plain data holder with no behaviour: an int id plus six string fields, each independently
 * settable and null until assigned.
 */
namespace Velnobex.Models
{
    public class UrlSoporte 
    {
        public int id { get; set; }
        public string contacto { get; set; }
        public string descripcion { get; set; }
        public string urlWeb { get; set; }
        public string urlFacebook { get; set; }
        public string urlInstagram { get; set; }
        public string urlTikTok { get; set; }
    }
}
