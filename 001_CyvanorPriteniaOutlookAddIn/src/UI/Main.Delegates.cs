/*
 * Declares the delegate signatures nested in Main. Each one takes the data it carries plus a
 * trailing object parameter, so a matching method pairs a payload (favourite matters, ledger
 * entries, contacts, relations, search results, timesheet minutes or to-do items) with that extra
 * argument.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Win32;
using Action = System.Action;
using Exception = System.Exception;
using MessageBox = System.Windows.MessageBox;
using OlExplorerViewMode = Microsoft.Office.Interop.Outlook.OlExplorerViewMode;
using Application = System.Windows.Application;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    public partial class Main : UserControl
    {
        public delegate void UpdateFavDelegate(List<MyMatter> content, object dummy);

        public delegate void UpdateLedgerEntriesUIDelegate(CustomerLedgerEntries[] entries, object dummy);

        public delegate void UpdateRecipientListViewUIDelegate(IList<ContactRelations> contacts, object dummy);

        public delegate void UpdateRelationUIDelegate(RelationItemSmall[] contactRelations, object dummy);

        /// <summary>
        /// Unlike the others, this signature is private, so only code inside Main can name it.
        /// </summary>
        private delegate void UpdateSearchResultDelegate(SearchResult[] res, object dummy);

        public delegate void UpdateSearchSpinner(bool show, object dummy);

        /// <summary>
        /// Carries two minute counts, a total and a chargeable total, as plain ints.
        /// </summary>
        public delegate void UpdateTimesheetDailyMinutesDelegate(int totalMinutes, int chargeableMinutes, object dummy);

        public delegate void UpdateTodoUIDelegate(ToDo[] content, object dummy);
    }
}
