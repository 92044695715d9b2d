/*
 * Builds a display item for one commercial activity by merging every entry in the list that shares
 * its ID. Giros are deduplicated by ID, keeping the first seen. Branches are concatenated, cut to
 * seven, and flagged when more existed.
 */
using System.Collections.Generic;
using System.Linq;
using Velnobex.Models;

namespace Velnobex.ViewModels.Redesign
{
    public class ComercialActivityUI
    {
        private const int LimitItems = 7;

        public int ID { get; }
        public string Actividad { get; }
        public List<GiroComercialInfo> GirosComerciales { get; }
        public List<SucursalClienteLogIn> Sucursales { get; }
        public bool VisibleSucursales => Sucursales.Count > 0;
        public bool AvailableViewAll { get; }

        // Junta las sucursales y giros de todas las entradas de la misma actividad comercial
        public ComercialActivityUI(ActividadComercialInfo actividadComercial, List<ActividadComercialInfo> actividadesComerciales)
        {
            var mismaActividad = actividadesComerciales.FindAll(act => act.ID == actividadComercial.ID);
            ID = actividadComercial.ID;
            Actividad = actividadComercial.actividad;
            GirosComerciales = mismaActividad.SelectMany(act => act.GirosComerciales ?? new List<GiroComercialInfo>())
                .GroupBy(giro => giro.ID).Select(giro => giro.First()).ToList();
            var sucursales = mismaActividad.SelectMany(act => act.Sucursales ?? new List<SucursalClienteLogIn>()).ToList();
            // With 9 merged branches, AvailableViewAll is true and Sucursales keeps the first 7;
            // with exactly 7, it is false.
            AvailableViewAll = sucursales.Count > LimitItems;
            Sucursales = sucursales.Take(LimitItems).ToList();
        }
    }
}
