namespace Cyvanor.Pritenia.Outlook.Service.Factory
{
    /// <summary>
    /// The contact types that tell clients, matters and archived matters apart.
    /// </summary>
    public class PriteniaSetup
    {
        public string ClientContactType { get; set; }
        public string JobContactType { get; set; }
        public string ArchivedJobContactType { get; set; }
    }
}
