/*
 * Holds the company-wide add-in setup as plain settable properties, with no checks or logic of its
 * own. A string that was never set stays null and a flag that was never set stays false, so code
 * that reads these values must handle both.
 */
namespace Cyvanor.Pritenia.Outlook.Service.Factory
{
    /// <summary>
    /// The add-in's company-wide setup, filled by NAVService.GetPriteniaOutlookSetup from the
    /// outlookSetup page.
    /// </summary>
    public class PriteniaOutlookSetup
    {
        public string DefaultDocCreationFolder { get; set; }
        /// <summary>
        /// The default folder names are only strings. Nothing here checks that either folder exists
        /// on a matter or that the two differ.
        /// </summary>
        public string DefaultEmailfolder { get; set; }
        public string DefaultFolderForAttachments { get; set; }
        public string DefaultWorkTypeCode { get; set; }
        public string DefaultUsageCategoryCode { get; set; }
        public string DefaultWorkTypeMail { get; set; }
        public string EmailSubject { get; set; }
        public bool JournalizeOnArchivedMatters { get; set; }
        public bool TimeRegistrationActive { get; set; }
        public bool ShowHideActionPaneActive { get; set; }
        public string timeUrl { get; set; }
        public string cmiURL { get; set; }
        public string icURL { get; set; }
        public bool UseAsynchJournalization { get; set; }
        public string SharepointDefaultUsername { get; set; }
        public string SharepointDefaultPassword { get; set; }
        public string Timeregistration_JobJnl_Tmplt { get; set; }
        public bool OpenPDFsInBrowser { get; set; }
        public string TimeRegistrationDimension { get; set; }
        public string MatterPrefixText { get; set; }
        public string OutlookMsgFileFolder { get; set; }
        public string Outlook_Help_URL { get; set; }
        public bool UseFullTextSearch { get; set; }
        /// <summary>
        /// An unset delay reads as 0.
        /// </summary>
        public int AppFocusDelay { get; set; }
    }
}
