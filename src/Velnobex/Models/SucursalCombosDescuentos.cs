/*
 * Container pairing two lists of Velnobex.ViewModels types. Neither list is initialised, so both
 * start null.
 */
using System.Collections.Generic;
using Velnobex.ViewModels;

namespace Velnobex.Models
{
    public class SucursalCombosDescuentos
    {
        public List<ComboClienteLogIn> Combos { get; set; }
        public List<DescuentoClienteLogIn> Descuentos { get; set; }
    }
}
