namespace Cyvanor.Pritenia.Shared.Data.Model
{
    /// <summary>
    /// A folder of a matter as a combo box entry: the path that is filed to, the indented text
    /// that is shown, and the indentation.
    /// </summary>
    public class FolderCbItem
    {
        public string FolderNameAndPath { get; set; }
        public string FolderDescription { get; set; }
        public string Level { get; set; }

        public override string ToString()
        {
            return FolderDescription;
        }
    }

    /// <summary>
    /// The same entry for the compose form region's shared folder box.
    /// </summary>
    public class FolderCbItemFR : FolderCbItem
    {
    }
}
