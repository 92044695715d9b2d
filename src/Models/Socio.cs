/*
 * Holds a partner account and, through ConfiguracionVisual, a CVSocio record with four string
 * values tied to the same partner by id_socio. Socio has no logic beyond two defaults. A new
 * instance is active and stamped with the moment it was built.
 */
using System;

namespace Velnobex.Models
{
    public class Socio
    {
        public Guid     ID                  {get; set;}
        public Int32    id_tipoCuenta       {get; set;}
        public String   empresa             {get; set;}
        public String   razonSocial         {get; set;}
        public Int32    id_giroComercial    {get; set;}
        public String   foto                {get; set;}
        public String   nombre              {get; set;}
        public String   telefono            {get; set;}
        public String   correo              {get; set;}
        /// <summary>
        /// DateTime.Now is read when each instance is constructed, in local time. A deserializer
        /// that supplies fechaCreacion or activo replaces these defaults.
        /// </summary>
        public DateTime fechaCreacion       {get; set;} = DateTime.Now;
        public Boolean  activo              {get; set;} = true;
        public Boolean  adminNegocio        { get; set; }
        public Boolean  adminReparto        { get; set; }
        public CVSocio  ConfiguracionVisual { get; set; }
    }

    public class CVSocio
    {
        public Guid     id_socio    {get; set;}
        public String   Principal   {get; set;}
        public String   Secundario  {get; set;}
        public String   Titulos     {get; set;}
        public String   Textos      {get; set;}
    }
}
