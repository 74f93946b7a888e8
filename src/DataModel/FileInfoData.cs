namespace miraLor.DataModel
{
    /// <summary>
    /// One file, or one cookie entry, found by a scan: its path and its size in bytes.
    /// </summary>
    public class FileInfoData
    {
        public string Path { get; set; } = string.Empty;
        public long TotalSize { get; set; }
    }
}
