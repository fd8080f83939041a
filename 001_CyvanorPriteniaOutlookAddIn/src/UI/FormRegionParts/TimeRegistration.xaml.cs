/*
 * Code-behind for a WPF time-entry panel. After each text or selection change it raises
 * TimeRegPanelStatus with the result of RegisterTime, which is true once a resource, usage
 * category, work type, numeric hours or minutes and a description are all present.
 * AllControlsValidated adds a posting-date check and also accepts a panel with all three text
 * boxes empty. When the description box gets focus while empty, the client language is checked for
 * the matter number set through MatterNo.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Timeregistration;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Windows;
using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts
{
    public partial class TimeRegistration
    {
        /// <summary>
        /// Stays empty until MatterNo is set from outside; the property is write-only.
        /// </summary>
        private string _matterNo = string.Empty;
        public string MatterNo
        {
            set { _matterNo = value; }
        }

        /// <summary>
        /// Returns true for a complete entry that includes a posting date, or when hours, minutes
        /// and description are all empty, whatever the combo boxes hold. For example, hours "2"
        /// with an empty description gives false, and all three boxes empty gives true.
        /// </summary>
        public bool AllControlsValidated()
        {
            if ((cbResNo.SelectedValue != null &&
                cbUsageCategory.SelectedValue != null &&
                cbWorkType.SelectedValue != null &&
                dpPostingDate.SelectedDate.HasValue &&
                (Utilities.Utilities.IsNumeric(txtHours.Text) || Utilities.Utilities.IsNumeric(txtMinutes.Text)) &&
                !string.IsNullOrEmpty(txtDescription.Text)) ||
                (string.IsNullOrEmpty(txtHours.Text) && string.IsNullOrEmpty(txtMinutes.Text) && string.IsNullOrEmpty(txtDescription.Text)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A stricter check than AllControlsValidated: there is no case for an empty entry, and the
        /// posting date is not checked. Hours or minutes alone is enough if either is numeric.
        /// </summary>
        public bool RegisterTime()
        {
            if (cbResNo.SelectedValue != null &&
                cbUsageCategory.SelectedValue != null &&
                cbWorkType.SelectedValue != null)
            {
                if (Utilities.Utilities.IsNumeric(txtHours.Text) || Utilities.Utilities.IsNumeric(txtMinutes.Text))
                {
                    if (!string.IsNullOrEmpty(txtDescription.Text))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public TimeRegistration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribers receive true when the entry is ready to register.
        /// </summary>
        public delegate void TimeRegPanelStatusHandler(bool status);
        public event TimeRegPanelStatusHandler TimeRegPanelStatus;

        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Without subscribers the change is ignored.
            if (TimeRegPanelStatus != null)
            {
                TimeRegPanelStatus(RegisterTime());
            }
        }

        private void SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Reports the same readiness check as a text change does.
            if (TimeRegPanelStatus != null)
            {
                TimeRegPanelStatus(RegisterTime());
            }
        }

        private void txtDescription_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only an empty description triggers the language check, so existing text is never
            // touched.
            if (string.IsNullOrEmpty(txtDescription.Text))
            {
                CheckClientLanguage();
            }

            txtDescription.Focus();
        }

        private void CheckClientLanguage()
        {
            // A new TimeRegistrationUtil is made on each call and receives the matter number,
            // which is empty if MatterNo was never set.
            TimeRegistrationUtil timeRegistrationutil = new TimeRegistrationUtil();
            timeRegistrationutil.CheckClientLanguage(_matterNo);
        }
    }
}
