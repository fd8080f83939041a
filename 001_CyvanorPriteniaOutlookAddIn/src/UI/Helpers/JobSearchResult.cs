/*
 * Exposes a job number and description as a bindable item for WPF. Each setter stores the value
 * and raises PropertyChanged with that property's name, but only when the new value differs from
 * the stored one. A view bound to JobNo or Description refreshes whenever either changes in code.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers
{
    #region Class_JobSearchResult

    public class JobSearchResult : System.ComponentModel.INotifyPropertyChanged
    {
        private string _JobNo;
        public string JobNo
        {
            get { return _JobNo; }
            set
            {
                // String != compares contents, so assigning the same text again raises no event.
                if (value != this._JobNo)
                {
                    this._JobNo = value;
                    this.NotifyPropertyChanged("JobNo");

                }
            }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != this._Description)
                {
                    this._Description = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; with the default empty name, WPF
        /// bindings treat every property as changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    #endregion
}
