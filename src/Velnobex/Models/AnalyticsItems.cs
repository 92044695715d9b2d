/*
 * Analytics data in which AnalyticsItems wraps a single AnalyticsEventos entry.
 */
using System;

namespace Velnobex.Models
{
    public class AnalyticsItems
    {
        /// <summary>
        /// Created with the object, so a newly built item never has a null Eventos.
        /// </summary>
        public AnalyticsEventos Eventos { get; set; } = new AnalyticsEventos();
    }

    /// <summary>
    /// Records one attempt: branch, business type, name and date, order ID, revenue and time,
    /// success flag and error text.
    /// </summary>
    public class AnalyticsEventos
    {
        public Guid IdSucursal { get; set; }
        public int TipoNegocio { get; set; }
        public string AttempName { get; set; }
        public DateTime AttempDate { get; set; }
        public int AttempOrderId { get; set; }
        public double AttempOrderRevenue { get; set; }
        public DateTime AttempOrderTime { get; set; }
        public bool Success { get; set; }
        public string SpecifyErrorDescription { get; set; }
    }
}
