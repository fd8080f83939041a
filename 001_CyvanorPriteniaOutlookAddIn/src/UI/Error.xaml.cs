/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
	public partial class Error : UserControl
	{
		public Error()
		{
			this.InitializeComponent();
		}
	}
}
