/*
 * Holds the report list for one user name given at construction. On first access it builds the
 * list and caches it in the instance.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Collections.Generic;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    class ReportRepository
    {
        private string _userName;

        public ReportRepository(string userName)
        {
            _userName = userName;
        }

        private List<ReportList> _reportList = null;
        public List<ReportList> ReportList
        {
            get
            {
                if (_reportList == null)
                {
                    NAVService service = new NAVService();

                    List<ReportList> reportList = new List<ReportList>();
                    // A placeholder entry with ReportId 0 and the "choose" text always comes
                    // first, ahead of the reports from the service.
                    reportList.Add(new ReportList()
                    {
                        ReportId = 0,
                        ReportName = Language.Language.ChooseWithDots
                    });

                    // The service call is made only on the first access; later reads return the
                    // cached list.
                    List<ReportList> ArrayReport = service.GetReportList(_userName);

                    reportList.AddRange(ArrayReport);

                    _reportList = reportList;
                }
                return _reportList;
            }
        }
    }
}
