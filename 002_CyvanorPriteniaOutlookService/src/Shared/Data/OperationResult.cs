using System.Collections.Generic;

namespace Cyvanor.Pritenia.Shared.Data
{
    /// <summary>
    /// Outcome of a service call. It counts as a success until a caller sets Succes to false;
    /// MessageList holds the payload strings on success and the error texts on failure.
    /// </summary>
    public class OperationResult
    {
        public bool Succes { get; set; } = true;

        public IList<string> MessageList { get; } = new List<string>();

        public void AddMessage(string message)
        {
            MessageList.Add(message);
        }
    }
}
