namespace Velnobex.Models
{
    // La dirección de origen o destino de un envío: la de un favor, con su nombre
    public class DireccionRegistro : DireccionFavorRegistro
    {
        /// <summary>
        /// Used in EnvioClienteRegistro for both the origin and the destination.
        /// </summary>
        public string nombreDireccion { get; set; }
    }
}
