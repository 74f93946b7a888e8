namespace miraLor.DataModel
{
    /// <summary>
    /// A row of the scan results: a category with its files, or one file of a category.
    /// </summary>
    public class FileInfoDisplay
    {
        public string Category { get; set; } = string.Empty;
        public string TotalSizeMB { get; set; } = string.Empty;
        public long TotalSize { get; set; }
        public int Count { get; set; }
        public List<FileInfoData> FilePath { get; set; } = new();
        public string Path { get; set; } = string.Empty;
        public BrowserInfo? browserInfo { get; set; }
    }
}
