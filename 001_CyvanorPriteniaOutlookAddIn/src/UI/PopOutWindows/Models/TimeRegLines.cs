/*
 * Holds one time registration line as a bindable object: identifiers, client and matter names,
 * posting date, quantities and prices, and two timer flags. Each setter stores the value in its
 * private backing field. Only when the new value differs from the stored one does it raise
 * PropertyChanged through NotifyPropertyChanged with the property's name, so only bindings to that
 * property refresh. Nothing is computed here: totals, prices and minutes are whatever the caller
 * sets, and no property depends on another.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.Models
{
    public class TimeRegLines : INotifyPropertyChanged
    {
        // These fields hold the values for the public properties.
        private string _ClientName;

        /// <summary>
        /// Fields keep their type defaults until set: null for strings, 0 for the numbers, false
        /// for the flags and DateTime.MinValue for the posting date.
        /// </summary>
        private string _Description;
        private int _Entry_No;
        private string _Job_No;
        private string _Key;
        private string _MatterName;
        private string _No;
        private DateTime _Posting_Date;
        /// <summary>
        /// Quantity and QtyMin are stored independently and no setter converts one into the other,
        /// so a caller changing one must also set the other to keep them in step.
        /// </summary>
        private decimal _Quantity;
        private int _QtyMin;
        /// <summary>
        /// Total_Price_LCY is not derived from Quantity and Unit_Price_LCY here; setting Quantity
        /// to 2 and Unit_Price_LCY to 50 leaves the total at whatever was last assigned.
        /// </summary>
        private decimal _Total_Price_LCY;
        private decimal _Unit_Price_LCY;
        private string _Work_Type_Code;
        private bool _Active;
        private bool _Transferred;

        public string ClientName
        {
            get
            {
                return _ClientName;
            }
            set
            {
                // Strings compare by value, so assigning an equal string raises nothing, while
                // going from null to an empty string counts as a change and notifies.
                if (value != _ClientName)
                {
                    _ClientName = value;
                    // The name literal must match the property name exactly, or a view bound to
                    // ClientName will not refresh; the same holds for every setter below.
                    NotifyPropertyChanged("ClientName");
                }
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public int Entry_No
        {
            get
            {
                return _Entry_No;
            }
            set
            {
                if (value != _Entry_No)
                {
                    _Entry_No = value;
                    NotifyPropertyChanged("Entry_No");
                }
            }
        }

        public string Job_No
        {
            get
            {
                return _Job_No;
            }
            set
            {
                if (value != _Job_No)
                {
                    _Job_No = value;
                    NotifyPropertyChanged("Job_No");
                }
            }
        }

        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                if (value != _Key)
                {
                    _Key = value;
                    NotifyPropertyChanged("Key");
                }
            }
        }

        public string MatterName
        {
            get
            {
                return _MatterName;
            }
            set
            {
                if (value != _MatterName)
                {
                    _MatterName = value;
                    NotifyPropertyChanged("MatterName");
                }
            }
        }

        public string No
        {
            get
            {
                return _No;
            }
            set
            {
                if (value != _No)
                {
                    _No = value;
                    NotifyPropertyChanged("No");
                }
            }
        }

        public DateTime Posting_Date
        {
            get
            {
                return _Posting_Date;
            }
            set
            {
                // DateTime equality compares ticks only, so changing just the Kind of an otherwise
                // equal date is treated as no change and raises no notification.
                if (value != _Posting_Date)
                {
                    _Posting_Date = value;
                    NotifyPropertyChanged("Posting_Date");
                }
            }
        }

        public decimal Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {
                // Decimal equality ignores trailing zeros, so replacing 1.5 with 1.50 counts as no
                // change: the new scale is not stored and nothing is raised.
                if (value != _Quantity)
                {
                    _Quantity = value;
                    NotifyPropertyChanged("Quantity");
                }
            }
        }

        public int QtyMin
        {
            get
            {
                return _QtyMin;
            }
            set
            {
                if (value != _QtyMin)
                {
                    _QtyMin = value;
                    NotifyPropertyChanged("QtyMin");
                }
            }
        }

        public decimal Unit_Price_LCY
        {
            get
            {
                return _Unit_Price_LCY;
            }
            set
            {
                if (value != _Unit_Price_LCY)
                {
                    _Unit_Price_LCY = value;
                    NotifyPropertyChanged("Unit_Price_LCY");
                }
            }
        }

        public decimal Total_Price_LCY
        {
            get
            {
                return _Total_Price_LCY;
            }
            set
            {
                if (value != _Total_Price_LCY)
                {
                    _Total_Price_LCY = value;
                    NotifyPropertyChanged("Total_Price_LCY");
                }
            }
        }

        public string Work_Type_Code
        {
            get
            {
                return _Work_Type_Code;
            }
            set
            {
                if (value != _Work_Type_Code)
                {
                    _Work_Type_Code = value;
                    NotifyPropertyChanged("Work_Type_Code");
                }
            }
        }

        /// <summary>
        /// True while the line's timer runs (a timer line's Active).
        /// </summary>
        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                // Only real transitions notify, so setting Active to true twice in a row raises
                // PropertyChanged once.
                if (value != _Active)
                {
                    _Active = value;
                    NotifyPropertyChanged("Active");
                }
            }
        }

        /// <summary>
        /// True once the line's time is registered on its matter (a timer line's Transferred).
        /// </summary>
        public bool Transferred
        {
            get
            {
                return _Transferred;
            }
            set
            {
                if (value != _Transferred)
                {
                    _Transferred = value;
                    NotifyPropertyChanged("Transferred");
                }
            }
        }

        // Create the NotifyPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With the default empty name, PropertyChangedEventArgs tells WPF bindings that every
        /// property changed; each setter here passes an explicit name instead.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            // The null check skips raising while no handler is attached, as with a line object
            // that has not been bound to a view yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
