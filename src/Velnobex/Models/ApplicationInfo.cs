/*
 * Pairs a partner GUID with an Apple ID string.
 */
using System;

namespace Velnobex.Models
{
    public class ApplicationInfo
    {
        public Guid id_socio { get; set; }
        public string appleId { get; set; }
    }
}
