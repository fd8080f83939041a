/*
 * Queue item states; default(QueueItemStatus) is Queued, the zero value.
 */
namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
    public enum QueueItemStatus
    {
        Queued,
        Processing,
        Transferred,
        Error
    }
}
