using System.Windows.Media.Imaging;

namespace miraLor.DataModel
{
    /// <summary>
    /// A folder to scan as a whole under one category name.
    /// </summary>
    public class ScanPath
    {
        public string CategoryName { get; set; } = string.Empty;
        public string PathValue { get; set; } = string.Empty;
        public BitmapSource? Bitmap { get; set; }
    }
}
