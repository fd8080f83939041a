// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): the enumerations and values the add-in uses.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6
    }

    /// <summary>
    /// Only four of Outlook's default folder kinds are defined in this stub; Outlook's enumeration
    /// has more, such as Outbox and Calendar.
    /// </summary>
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderDrafts = 16
    }

    public enum OlFormatText
    {
        olFormatTextText = 1
    }

    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2
    }

    public enum OlItemType
    {
        olMailItem = 0,
        olTaskItem = 3,
        olPostItem = 6
    }

    /// <summary>Recipient kinds; <see cref="Recipient.Type"/> holds them as int.</summary>
    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlPane
    {
        olOutlookBar = 1,
        olFolderList = 2,
        olPreview = 3,
        olNavigationPane = 4
    }

    public enum OlSaveAsType
    {
        olTXT = 0,
        olMSG = 3,
        olHTML = 5,
        olMSGUnicode = 9
    }

    public enum OlTaskStatus
    {
        olTaskNotStarted = 0,
        olTaskInProgress = 1,
        olTaskComplete = 2,
        olTaskWaiting = 3,
        olTaskDeferred = 4
    }

    public enum OlUserPropertyType
    {
        olText = 1
    }

    public enum OlExplorerViewMode
    {
        olExplorerViewModeNormal = 0,
        olExplorerViewModeCompact = 1
    }

    public enum OlFormRegionMode
    {
        olFormRegionRead = 0,
        olFormRegionCompose = 1,
        olFormRegionPreview = 2
    }

    public enum OlFormRegionSize
    {
        olFormRegionTypeSeparate = 0,
        olFormRegionTypeAdjoining = 1
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }
}
