/*
 * Builds a branch's weekly schedule for display. The constructor turns each HorarioSemanal entry
 * of the given Sucursal into a HorariosHelper row with the day, an hours text or "Cerrado", and a
 * label style, and the row for today is bold. Everything runs once at construction. An exception
 * is only written to debug output, and any rows already added are kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class HorarioScursalVM : BaseViewModel
    {
        public List<HorariosHelper> Horarios
        {
            get => horarios;
            set
            {
                if (Equals(horarios, value))
                    return;
                horarios = value;
                OnPropertyChanged("Horarios");
            }
        }
        public string Sucursal
        {
            get => sucursal;
            set
            {
                if (string.Equals(sucursal, value, StringComparison.Ordinal))
                    return;
                sucursal = value;
                OnPropertyChanged("Sucursal");
            }
        }

        private string sucursal;
        /// <summary>
        /// Rows are added to this list in place during construction, so the Horarios setter and its
        /// change notification are not used for them.
        /// </summary>
        private List<HorariosHelper> horarios { get; set; } = new List<HorariosHelper>();

        public HorarioScursalVM(Sucursal sucursal)
        {
            GetHorarioSucursal(sucursal);
        }

        private void GetHorarioSucursal(Sucursal sucursal)
        {
            try
            {
                Sucursal = "Horario de " + sucursal.sucursal;
                var horarioDia = sucursal.HorarioSemanal.Find(x => x.numeroDia == (int)DateTime.Now.DayOfWeek);
                foreach (var sucursalHorario in sucursal.HorarioSemanal)
                {
                    // Each time is parsed from its string form and shifted to local time.
                    // ToLocalTime treats a value of Unspecified or Utc kind as UTC.
                    var fechaInicio = Convert.ToDateTime(sucursalHorario.horaInicio.ToString()).ToLocalTime();
                    var fechaFin = Convert.ToDateTime(sucursalHorario.horaFin.ToString()).ToLocalTime();
                    string horaInicio = fechaInicio.TimeOfDay.ToString(@"hh\:mm");
                    string horaFin = fechaFin.TimeOfDay.ToString(@"hh\:mm");
                    if (horaInicio.Contains("."))
                    {
                        horaInicio = horaInicio.Replace(".", "");
                    }

                    if (horaInicio.Contains(" "))
                    {
                        horaInicio = horaInicio.Replace(" ", "");
                    }

                    if (horaFin.Contains("."))
                    {
                        horaFin = horaFin.Replace(".", "");
                    }

                    if (horaFin.Contains(" "))
                    {
                        horaFin = horaFin.Replace(" ", "");
                    }
                    // The hh\:mm format gives five characters, so inserting at index 5 appends a
                    // space. For example, 08:30 and 17:00 end up as the text "08:30  - 17:00 ".
                    horaInicio = horaInicio.Insert(5, " ");
                    horaFin = horaFin.Insert(5, " ");
                    // DayOfWeek casts to 0 for Sunday through 6 for Saturday, and numeroDia is
                    // compared with that number to choose the bold style.
                    Horarios.Add(new HorariosHelper
                    {
                        Dia = sucursalHorario.dia,
                        Texto = sucursalHorario.abierto ? $"{horaInicio} - {horaFin}" : "Cerrado",
                        StyleText = sucursalHorario.numeroDia.Equals((int)DateTime.Now.DayOfWeek) ? (Style)Application.Current.Resources["Label-Palanquin-Bold"] : (Style)Application.Current.Resources["Label-Palanquin-Regular"]
                    });
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }           
        }
    }
}
