using System.Windows.Media.Imaging;

namespace miraLor.DataModel
{
    /// <summary>
    /// The icon and label shown beside a scan result row.
    /// </summary>
    public class BrowserInfo
    {
        public BitmapSource? Icon { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
