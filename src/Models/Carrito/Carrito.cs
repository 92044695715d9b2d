/*
 * Holds a cart's serializable state: user, branch, timestamps, detail lines and logs.
 * id_tipo_carrito has no setter and reads as 1. nuevo starts true. Cupon is skipped by Newtonsoft
 * serialization.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Velnobex.ViewModels;

namespace Velnobex.Models.Carrito
{
    public class Carrito
    {
        public Int64? ID { get; set; }
        public int id_usuario { get; set; }
        public int id_tipo_carrito { get => 1; }
        public Guid id_sucursal { get; set; }
        public DateTime? fechaCreacion { get; set; }
        public DateTime? fechaEdicion { get; set; }
        public List<CarritoDetalle> carritoDetalle { get; set; } = new List<CarritoDetalle>();
        public bool? nuevo { get; set; } = true;
        public List<CarritoLogs> logs { get; set; } = new List<CarritoLogs>();

        [JsonIgnore]
        public ShoppingCarViewModelV1_1.CuponHelper Cupon { get; set; }
    }
}
