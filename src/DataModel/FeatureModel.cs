using System.Windows.Media.Imaging;

namespace miraLor.DataModel
{
    /// <summary>
    /// An item of the scan menu. IsSelected is what its tick box sets; Category and FeatureName
    /// name the group of a selected copy.
    /// </summary>
    public class FeatureModel : ObservableObject
    {
        private bool _isSelected;

        public string Name { get; set; } = string.Empty;
        public string PathValue { get; set; } = string.Empty;
        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }
        public BitmapSource? Bitmap { get; set; }
        public string Category { get; set; } = string.Empty;
        public string FeatureName { get; set; } = string.Empty;
    }
}
