/*
 * A search mode for time registration, made of a number and a display text.
 */
namespace Cyvanor.Pritenia.Outlook.AddIn.Model
{
    public class TimeRegistrationSearchType
    {
        public int No { get; set; }
        public string Description { get; set; }
        public TimeRegistrationSearchType() { }
    }
}
