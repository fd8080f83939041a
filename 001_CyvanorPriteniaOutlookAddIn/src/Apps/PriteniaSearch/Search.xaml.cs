using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Cyvanor.Pritenia.Outlook.AddIn.Apps.PriteniaSearch.EntityModel;

namespace Cyvanor.Pritenia.Outlook.AddIn.Apps.PriteniaSearch
{
	/// <summary>
	/// Interaction logic for Search.xaml
	/// </summary>
	public partial class Search : Window
	{
		private delegate void UpdateDataGridDelegate(System.Collections.Generic.List<Documents> documents, object dummy);

		public Search()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Performs entity framework context search and displays results in DataGrid
		/// </summary>
		private void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			var model = new PriteniaDocIndexEntities();
			// The store function runs synchronously on the click thread. ToList reads every row
			// before the grid is bound.
			List<Documents> result = model.FullTextSearch(txtUserEntry.Text).ToList();

			// The second argument only fills the delegate signature and is passed through
			// untouched.
			UpdateDataGrid(result, new object());
		}
        
		/// <summary>
		/// Updates DataGrid, used in multithreading
		/// </summary>
		private void UpdateDataGrid(List<Documents> documents, object dummy)
		{
			// When called from a worker thread, this re-posts itself asynchronously onto the
			// grid's dispatcher, because WPF controls may only be touched from their owning
			// thread.
			if (!this.dgResult.Dispatcher.CheckAccess())
			{
				this.dgResult.Dispatcher.BeginInvoke(new UpdateDataGridDelegate(this.UpdateDataGrid), documents, dummy);
			}
			else
			{
				this.dgResult.ItemsSource = documents;
			}
		}
	}
}
