/*
 * Holds the figures for one week of a time registration summary as bindable strings. It has a date
 * for each day from Monday to Sunday, a week number, and per-day and weekly values for used time
 * and for billable time. Every setter compares the new string with its backing field and, only on
 * a difference, stores it and raises PropertyChanged with the property's name through
 * NotifyPropertyChanged. All values are plain strings, so parsing, formatting and summing happen
 * in whichever code fills the object. The class does not check that the weekly totals match the
 * daily values or that the dates belong to one week.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.Models
{
    /// <summary>
    /// Filling a full week sets up to 24 properties and so raises up to 24 separate PropertyChanged
    /// events, one per value that actually changed; there is no batch update.
    /// </summary>
    public class TimeRegMain : INotifyPropertyChanged
    {
        // These fields hold the values for the public properties.
        private string _DateMonday;

        /// <summary>
        /// The date fields, one per weekday, stay null until assigned, so a bound label shows
        /// nothing for a day that was never filled in.
        /// </summary>
        private string _DateTuesday;
        private string _DateWednesday;
        private string _DateThursday;
        private string _DateFriday;
        private string _DateSaturday;
        private string _DateSunday;
        /// <summary>
        /// _IntWeekNo is kept as a string like every other value here; no range or format check is
        /// applied, so any text a caller assigns is shown as is.
        /// </summary>
        private string _IntWeekNo;

        /// <summary>
        /// The used-time fields form a set of eight: one per weekday plus _UsedTimeWeekly, which is
        /// stored on its own rather than computed from the seven daily values.
        /// </summary>
        private string _UsedTimeMonday;
        private string _UsedTimeTuesday;
        private string _UsedTimeWednesday;
        private string _UsedTimeThursday;
        private string _UsedTimeFriday;
        private string _UsedTimeSaturday;
        private string _UsedTimeSunday;
        private string _UsedTimeWeekly;

        /// <summary>
        /// The billable-time fields mirror the used-time set, and nothing here links a day's
        /// billable value to its used value, so billable may exceed used if a caller sets it that
        /// way.
        /// </summary>
        private string _BillableTimeMonday;
        private string _BillableTimeTuesday;
        private string _BillableTimeWednesday;
        private string _BillableTimeThursday;
        private string _BillableTimeFriday;
        private string _BillableTimeSaturday;
        private string _BillableTimeSunday;
        private string _BillableTimeWeekly;

        public string DateMonday
        {
            get
            {
                return _DateMonday;
            }
            set
            {
                // The comparison is ordinal string equality, so reformatting "1:30" as "01:30"
                // counts as a change and notifies, while assigning the same text again is ignored.
                if (value != _DateMonday)
                {
                    _DateMonday = value;
                    // Each setter passes its own name as a literal; renaming a property without
                    // updating the literal leaves bindings to the new name without refreshes.
                    NotifyPropertyChanged("DateMonday");
                }
            }
        }

        public string DateTuesday
        {
            get
            {
                return _DateTuesday;
            }
            set
            {
                if (value != _DateTuesday)
                {
                    _DateTuesday = value;
                    NotifyPropertyChanged("DateTuesday");
                }
            }
        }

        public string DateWednesday
        {
            get
            {
                return _DateWednesday;
            }
            set
            {
                if (value != _DateWednesday)
                {
                    _DateWednesday = value;
                    NotifyPropertyChanged("DateWednesday");
                }
            }
        }

        public string DateThursday
        {
            get
            {
                return _DateThursday;
            }
            set
            {
                if (value != _DateThursday)
                {
                    _DateThursday = value;
                    NotifyPropertyChanged("DateThursday");
                }
            }
        }

        public string DateFriday
        {
            get
            {
                return _DateFriday;
            }
            set
            {
                if (value != _DateFriday)
                {
                    _DateFriday = value;
                    NotifyPropertyChanged("DateFriday");
                }
            }
        }

        public string DateSaturday
        {
            get
            {
                return _DateSaturday;
            }
            set
            {
                if (value != _DateSaturday)
                {
                    _DateSaturday = value;
                    NotifyPropertyChanged("DateSaturday");
                }
            }
        }

        public string DateSunday
        {
            get
            {
                return _DateSunday;
            }
            set
            {
                if (value != _DateSunday)
                {
                    _DateSunday = value;
                    NotifyPropertyChanged("DateSunday");
                }
            }
        }

        public string IntWeekNo
        {
            get
            {
                return _IntWeekNo;
            }
            set
            {
                // Setting IntWeekNo does not touch the date properties, so moving to another week
                // means updating each of the seven dates as well, each firing its own
                // notification.
                if (value != _IntWeekNo)
                {
                    _IntWeekNo = value;
                    NotifyPropertyChanged("IntWeekNo");
                }
            }
        }

        public string UsedTimeMonday
        {
            get
            {
                return _UsedTimeMonday;
            }
            set
            {
                if (value != _UsedTimeMonday)
                {
                    _UsedTimeMonday = value;
                    NotifyPropertyChanged("UsedTimeMonday");
                }
            }
        }

        public string UsedTimeTuesday
        {
            get
            {
                return _UsedTimeTuesday;
            }
            set
            {
                if (value != _UsedTimeTuesday)
                {
                    _UsedTimeTuesday = value;
                    NotifyPropertyChanged("UsedTimeTuesday");
                }
            }
        }

        public string UsedTimeWednesday
        {
            get
            {
                return _UsedTimeWednesday;
            }
            set
            {
                if (value != _UsedTimeWednesday)
                {
                    _UsedTimeWednesday = value;
                    NotifyPropertyChanged("UsedTimeWednesday");
                }
            }
        }

        public string UsedTimeThursday
        {
            get
            {
                return _UsedTimeThursday;
            }
            set
            {
                if (value != _UsedTimeThursday)
                {
                    _UsedTimeThursday = value;
                    NotifyPropertyChanged("UsedTimeThursday");
                }
            }
        }

        public string UsedTimeFriday
        {
            get
            {
                return _UsedTimeFriday;
            }
            set
            {
                if (value != _UsedTimeFriday)
                {
                    _UsedTimeFriday = value;
                    NotifyPropertyChanged("UsedTimeFriday");
                }
            }
        }

        public string UsedTimeSaturday
        {
            get
            {
                return _UsedTimeSaturday;
            }
            set
            {
                if (value != _UsedTimeSaturday)
                {
                    _UsedTimeSaturday = value;
                    NotifyPropertyChanged("UsedTimeSaturday");
                }
            }
        }

        public string UsedTimeSunday
        {
            get
            {
                return _UsedTimeSunday;
            }
            set
            {
                if (value != _UsedTimeSunday)
                {
                    _UsedTimeSunday = value;
                    NotifyPropertyChanged("UsedTimeSunday");
                }
            }
        }

        /// <summary>
        /// UsedTimeWeekly is independent: changing a daily used time, say Monday from "2" to "3",
        /// leaves the weekly figure as it was until the caller sets it again.
        /// </summary>
        public string UsedTimeWeekly
        {
            get
            {
                return _UsedTimeWeekly;
            }
            set
            {
                if (value != _UsedTimeWeekly)
                {
                    _UsedTimeWeekly = value;
                    NotifyPropertyChanged("UsedTimeWeekly");
                }
            }
        }

        public string BillableTimeMonday
        {
            get
            {
                return _BillableTimeMonday;
            }
            set
            {
                if (value != _BillableTimeMonday)
                {
                    _BillableTimeMonday = value;
                    NotifyPropertyChanged("BillableTimeMonday");
                }
            }
        }

        public string BillableTimeTuesday
        {
            get
            {
                return _BillableTimeTuesday;
            }
            set
            {
                if (value != _BillableTimeTuesday)
                {
                    _BillableTimeTuesday = value;
                    NotifyPropertyChanged("BillableTimeTuesday");
                }
            }
        }

        public string BillableTimeWednesday
        {
            get
            {
                return _BillableTimeWednesday;
            }
            set
            {
                if (value != _BillableTimeWednesday)
                {
                    _BillableTimeWednesday = value;
                    NotifyPropertyChanged("BillableTimeWednesday");
                }
            }
        }

        public string BillableTimeThursday
        {
            get
            {
                return _BillableTimeThursday;
            }
            set
            {
                if (value != _BillableTimeThursday)
                {
                    _BillableTimeThursday = value;
                    NotifyPropertyChanged("BillableTimeThursday");
                }
            }
        }

        public string BillableTimeFriday
        {
            get
            {
                return _BillableTimeFriday;
            }
            set
            {
                if (value != _BillableTimeFriday)
                {
                    _BillableTimeFriday = value;
                    NotifyPropertyChanged("BillableTimeFriday");
                }
            }
        }

        public string BillableTimeSaturday
        {
            get
            {
                return _BillableTimeSaturday;
            }
            set
            {
                if (value != _BillableTimeSaturday)
                {
                    _BillableTimeSaturday = value;
                    NotifyPropertyChanged("BillableTimeSaturday");
                }
            }
        }

        public string BillableTimeSunday
        {
            get
            {
                return _BillableTimeSunday;
            }
            set
            {
                if (value != _BillableTimeSunday)
                {
                    _BillableTimeSunday = value;
                    NotifyPropertyChanged("BillableTimeSunday");
                }
            }
        }

        /// <summary>
        /// BillableTimeWeekly, like UsedTimeWeekly, must be reassigned by the caller after any
        /// daily billable change to keep the summary consistent.
        /// </summary>
        public string BillableTimeWeekly
        {
            get
            {
                return _BillableTimeWeekly;
            }
            set
            {
                if (value != _BillableTimeWeekly)
                {
                    _BillableTimeWeekly = value;
                    NotifyPropertyChanged("BillableTimeWeekly");
                }
            }
        }

        // Create the NotifyPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The parameter defaults to an empty name, which WPF treats as all properties changed;
        /// every setter here supplies a specific name, so only the changed value's bindings
        /// refresh.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            // Raising is skipped while no handler is attached, so setting properties before the
            // object is bound costs only the field assignment.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
