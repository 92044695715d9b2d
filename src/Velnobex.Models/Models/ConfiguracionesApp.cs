/*
 * Bundles an app configuration's color list with a list of per-partner service-type entries, each
 * holding a description and an active flag.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ConfiguracionesApp
    {
        public Guid idConfiguracion { get; set; }
        public Guid ID { get; set; }
        public List<ColoresAplicacion> listaColores { get; set; }
        public List<ServicioServicios> listaServicios { get; set; }
    }
   
    public class ServicioServicios
    {        
        public Guid IdSocio { get; set; }
        public int idTipoServicio { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
