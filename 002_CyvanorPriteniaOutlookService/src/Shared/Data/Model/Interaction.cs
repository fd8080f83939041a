namespace Cyvanor.Pritenia.Shared.Data.Model
{
    /// <summary>
    /// An interaction template as the New interaction tab lists it: the default time split in
    /// hours and minutes, the file type's icon and text, and the folder the result goes to.
    /// </summary>
    public class DocumentTemplate
    {
        public DocumentTemplate(string code, string defaultTimeHour, string defaultTimeMin, string description, string image, string fileType, string defaultFolder)
        {
            Code = code;
            DefaultTimeHour = defaultTimeHour;
            DefaultTimeMin = defaultTimeMin;
            Description = description;
            Image = image;
            FileType = fileType;
            DefaultFolder = defaultFolder;
        }

        public string Code { get; set; }
        public string DefaultTimeHour { get; set; }
        public string DefaultTimeMin { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string FileType { get; set; }
        public string DefaultFolder { get; set; }
        public bool RunMacroBeforeMerge { get; set; }
        public bool RunMacroAfterMerge { get; set; }
        public string TemplateDocument { get; set; }
    }

    /// <summary>
    /// One note on a client; the contact's Notes field holds a JSON list of them.
    /// </summary>
    public class NotesObject
    {
        public string Note { get; set; }
        public string CreatedOn { get; set; }
        public string UserID { get; set; }
    }
}
