/*
 * One schedule entry with TimeSpan horaInicio and horaFin, an abierto flag, a dia string and an
 * int numeroDia.
 */
using System;

namespace Velnobex.Models
{
    public class SucursalHorario
    {
        public String dia { get; set; }
        public bool abierto { get; set; }
        public TimeSpan horaInicio { get; set; }
        public TimeSpan horaFin { get; set; }
        public int numeroDia { get; set; }
    }
}
