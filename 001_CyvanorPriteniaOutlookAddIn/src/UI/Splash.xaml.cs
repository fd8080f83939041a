/*
 * Code-behind for a splash control that only builds its markup-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : UserControl
    {
        public Splash()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the spinner's Loaded event without doing anything.
        /// </summary>
        private void SimpleRingSpinner_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
