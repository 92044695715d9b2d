/*
 * Builds the two option lists for scheduling a taxi: half-hour time slots for one day, and
 * selectable days starting today. The constructor fills both once. Each list property notifies
 * only when a different list instance is assigned, so each loader builds a fresh list and assigns
 * it in one step. The nested Hour and Day items raise their own change notifications for value,
 * label and colour, and Hour also for enabled state and opacity. Their selection flags are plain
 * fields that raise nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing;
namespace Velnobex.ViewModels.Taxi

{
    public class ProgramTaxiViewModel : INotifyPropertyChanged
    {
        private List<Hour> hours { get; set; } = new List<Hour>();
        public List<Hour> Hours
        {
            get => hours;
            set
            {
                // List<T> does not override Equals, so this is a reference check. Reassigning the
                // same instance raises nothing, while a new list with identical items still
                // notifies.
                if (Equals(Hours, value))
                {
                    return;
                }
                else
                {
                    hours = value;
                    OnPropertyChanged();
                }
            }
        }
        private List<Day> days { get; set; } = new List<Day>();
        public List<Day> Days
        {
            get => days;
            set
            {
                if (Equals(Days, value))
                {
                    return;
                }
                else
                {
                    days = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Any PropertyChanged raised while these loaders run has no outside subscriber yet, since
        /// handlers can only be attached after the constructor returns.
        /// </summary>
        public ProgramTaxiViewModel()
        {
            LoadDays();
            LoadHours();
        }
        /// <summary>
        /// Produces 48 slots covering one day. Midnight is added first, then the loop adds 47 steps
        /// of 30 minutes, so the slots run 00:00, 00:30, … 23:30 and never reach the next day.
        /// Labels come from ToShortTimeString, so their format follows the current culture.
        /// </summary>
        void LoadHours()
        {
            List<Hour> hours = new List<Hour>

            {
                new Hour
                {
                    hour = DateTime.MinValue.TimeOfDay,
                    hourText = new DateTime().ToShortTimeString()
                }
            };
            DateTime d = new DateTime();
            for (int i = 0; i < 47; i++)
            {
                d = d.Add(TimeSpan.FromMinutes(30));
                hours.Add(new Hour
                {
                    hour = d.TimeOfDay,
                    hourText = d.ToShortTimeString()
                });
            }
            Hours = hours;
        }
        /// <summary>
        /// Rounds dt up to the next multiple of d counted from tick zero, keeping its Kind. With d
        /// of 15 minutes, 10:07 becomes 10:15 and 10:15 stays 10:15, because adding d.Ticks - 1
        /// only pushes values that are not already on a boundary. A zero d throws
        /// DivideByZeroException.
        /// </summary>
        DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }
        /// <summary>
        /// The list length equals the number of days in the current month: today, tomorrow, then
        /// offsets 2 up to the month's last day minus one. For a 30-day month that is 2 + 28 = 30
        /// entries, running past the month's end unless today is the 1st.
        /// </summary>
        void LoadDays()
        {
            List<Day> days = new List<Day>
            {
                new Day
                {
                    // Today and tomorrow keep the current time of day, whereas the loop's entries
                    // are truncated to midnight by .Date.
                    day = DateTime.Now,
                    dayText = "Hoy"
                },
                new Day
                {
                    day = DateTime.Now.AddDays(1.0),
                    dayText = "Mañana"
                }
            };
            // The first of the month plus one month minus one day is the month's last day; only
            // its day number is used, as the loop bound.
            DateTime dateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime dateTime2 = dateTime.AddMonths(1).AddDays(-1.0);
            for (int i = 2; i < dateTime2.Day; i++)
            {
                DateTime date = DateTime.Now.AddDays(i).Date;
                // Weekday and month names in the label come from the current culture.
                days.Add(new Day
                {
                    day = date,
                    dayText = date.ToString("dddd, dd MMMM")
                });
            }
            Days = days;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public class Hour : INotifyPropertyChanged
        {
            private string _hourText;
            public string hourText
            {
                get => _hourText;
                set
                {
                    if (String.Equals(_hourText, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    else
                    {
                        _hourText = value;
                        OnPropertyChanged();
                    }
                }
            }
            private TimeSpan _hour;
            public System.TimeSpan hour
            {
                get => _hour;
                set
                {
                    if (TimeSpan.Equals(_hour, value))
                    {
                        return;
                    }
                    else
                    {
                        _hour = value;
                        OnPropertyChanged();
                    }
                }
            }
            private Color backgroundColorHour { get; set; }
            public Color BackgroundColorHour
            {
                get => backgroundColorHour;
                set
                {
                    // System.Drawing.Color equality also compares name and known-colour state. A
                    // named colour and the same ARGB value built with FromArgb are therefore
                    // unequal, and swapping one for the other still notifies.
                    if (BackgroundColorHour == value)
                    {
                        return;
                    }
                    else
                    {
                        backgroundColorHour = value;
                        OnPropertyChanged();
                    }
                }
            }
            private bool enabledHour { get; set; } = true;
            public bool EnabledHour
            {
                get => enabledHour;
                set
                {
                    if (EnabledHour == value)
                    {
                        return;
                    }
                    else
                    {
                        enabledHour = value;
                        OnPropertyChanged();
                    }
                }
            }
            private decimal opacityHour { get; set; } = 1;
            public decimal OpacityHour
            {
                get => opacityHour;
                set
                {
                    if (decimal.Equals(OpacityHour, value))
                    {
                        return;
                    }
                    else
                    {
                        opacityHour = value;
                        OnPropertyChanged();
                    }
                }
            }
            /// <summary>
            /// Writing this field raises no PropertyChanged, so bound views are not told of the
            /// change.
            /// </summary>
            public bool isSelected;

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        
        public class Day : INotifyPropertyChanged
        {
            private DateTime _day;
            public DateTime day
            {
                get => _day;
                set
                {
                    // DateTime equality compares ticks only, so values that differ just in Kind
                    // count as equal and raise nothing.
                    if (DateTime.Equals(_day, value))
                    {
                        return;
                    }
                    else
                    {
                        _day = value;
                        OnPropertyChanged();
                    }

                }
            }
            private string _dayText;
            public string dayText
            {
                get => _dayText;
                set
                {
                    if (String.Equals(_dayText, value, StringComparison.Ordinal))
                    {
                        return;
                    }
                    else
                    {
                        _dayText = value;
                        OnPropertyChanged();
                    }
                }

            }
            private Color backgroundColorDay { get; set; }
            public Color BackgroundColorDay
            {
                get => backgroundColorDay;
                set
                {
                    if (BackgroundColorDay == value)
                    {
                        return;
                    }
                    else
                    {
                        backgroundColorDay = value;
                        OnPropertyChanged();
                    }
                }
            }
            /// <summary>
            /// Like Hour.isSelected, a plain field with no change notification.
            /// </summary>
            public bool isSeleceted;

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

        }
    }
}
