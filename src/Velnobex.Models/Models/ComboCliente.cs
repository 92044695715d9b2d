/*
 * A reduced combo view for a client: branch name, one photo plus a photo list, combo price, short
 * code and component products, reusing FotosCombo and ProductoCombo.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ComboCliente
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public string nombre { get; set; }
        public string sucursal { get; set; }
        public string descripcion { get; set; }
        public string foto { get; set; }
        public decimal precioCombo { get; set; }
        public List<FotosCombo> Fotos { get; set; }
        public string codigo_corto { get; set; }
        public List<ProductoCombo> Productos { get; set; }
    }
}
