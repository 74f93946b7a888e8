using System.Windows.Media.Imaging;

namespace miraLor.DataModel
{
    /// <summary>
    /// A group of the scan menu, such as a browser or Windows Explorer, with its items.
    /// </summary>
    public class ScanModel
    {
        public string ItemName { get; set; } = string.Empty;
        public BitmapSource? Bitmap { get; set; }
        public List<FeatureModel> featureModel { get; set; } = new();
    }
}
