namespace DorbeRixLibraries.Models
{
    /// <summary>The sheet the server filled: its id and its name.</summary>
    public class SpreadSheetExportReplyModel
    {
        public string Guid { get; set; }
        public string FileName { get; set; }
    }
}
