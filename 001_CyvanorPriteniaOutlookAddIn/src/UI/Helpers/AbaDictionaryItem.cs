/*
 * Pairs a string name with an untyped object value.
 */
namespace Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers
{
    public class AbaDictionaryItem
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

}
