// Stand-in for Telerik.Windows.Controls (Telerik UI for WPF, not served by any registry): RadDateTimePicker and RadDatePicker over WPF's DatePicker.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A date picker: WPF's DatePicker (SelectedDate is its DateTime?) that also raises
    /// SelectionChanged, with SelectionChangedEventArgs, whenever the selected date changes.
    /// </summary>
    public class RadDateTimePicker : DatePicker
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadDateTimePicker));

        public RadDateTimePicker()
        {
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }
    }

    /// <summary>The date-only picker the add-in's XAML names.</summary>
    public class RadDatePicker : RadDateTimePicker
    {
        public RadDatePicker()
        {
        }
    }
}
