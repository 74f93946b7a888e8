using System.Windows.Media;

namespace miraLor.DataModel
{
    /// <summary>
    /// A program read from an Uninstall registry key.
    /// </summary>
    public class InstalledProgram
    {
        public string? Name { get; set; }
        public string? Publisher { get; set; }
        public string? Version { get; set; }
        public string? UninstallString { get; set; }
        public string? QuietUninstallString { get; set; }
        public string? ModifyPath { get; set; }
        public string? ProductCode { get; set; }
        public bool IsSystemComponent { get; set; }
        public long? EstimatedSizeKB { get; set; }
        public DateTime? InstallDate { get; set; }
        public ImageSource? Icon { get; set; }

        /// <summary>
        /// EstimatedSizeKB as text in KB, MB or GB with up to two decimals; empty when unknown.
        /// </summary>
        public string DisplaySize => EstimatedSizeKB switch
        {
            null => string.Empty,
            < 1024 => $"{EstimatedSizeKB} KB",
            < 1024 * 1024 => $"{EstimatedSizeKB / 1024.0:0.##} MB",
            _ => $"{EstimatedSizeKB / (1024.0 * 1024):0.##} GB",
        };
    }
}
