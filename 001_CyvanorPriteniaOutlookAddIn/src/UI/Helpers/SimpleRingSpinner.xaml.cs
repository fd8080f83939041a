/*
 * Code-behind for a spinner user control, plus two binding converters that turn boolean inputs
 * into Visibility. Both converters work one way only and throw on ConvertBack.
 * TypeVisibilityConverter shows an element for true and collapses it for false.
 * TextInputToVisibilityConverter shows an element only when its first bool is true and its second
 * is false, or when either input is not a bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers
{
    /// <summary>
    /// Interaction logic for SimpleRingSpinner.xaml
    /// </summary>
    public partial class SimpleRingSpinner : UserControl
    {
        public SimpleRingSpinner()
        {
            InitializeComponent();
        }
    }

    #region Classes
    #region Class_namespace_TypeVisiblityConverter
    public class TypeVisibilityConverter : System.Windows.Data.IValueConverter
    {
        #region Implementation of IVlaueConverter

        /// <summary>
        /// Expects a bool: true gives Visible, and false gives Collapsed, which also frees the
        /// element's layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        /// <summary>
        /// Source values cannot be set from the view.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    #endregion

    #region Class_namespace_TypeInputToVisibilityConverter
    public class TextInputToVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // If either input is not a bool, this test fails and the method falls through to
            // Visible; at least two values must be supplied.
            if (values[0] is bool && values[1] is bool)
            {
                // Collapsed when values[1] is true or values[0] is false. Examples: (true, false)
                // gives Visible, while (false, false) and (true, true) give Collapsed.
                bool focusValue = !(bool)values[0];
                if ((bool)values[1] || focusValue)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    #endregion

    #endregion
}
