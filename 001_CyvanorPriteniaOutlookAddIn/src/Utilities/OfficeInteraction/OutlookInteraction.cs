/*
 * Declares an internal class with no members in the office interaction namespace.
 */
namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction
{
    class OutlookInteraction
    {
    }
}
