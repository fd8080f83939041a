/*
 * Multi-binding converter: collapses the target when both inputs are booleans and the second is
 * true or the first false, otherwise shows it. ConvertBack throws, so binding is one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyvanor.Pritenia.Outlook.AddIn.Apps.PriteniaSearch
{	
	public class TextInputToVisibilityConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// (true, false) gives Visible; (true, true) or (false, false) gives Collapsed; any
			// non-boolean input gives Visible.
			if (values[0] is bool && values[1] is bool)
			{
				if ((bool)values[1] || !(bool)values[0])
				{
					return Visibility.Collapsed;
				}
			}            
			return Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
