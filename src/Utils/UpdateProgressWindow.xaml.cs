using System.Windows;

namespace miraLor.Utils
{
    /// <summary>
    /// Shows the progress of an update's download and install.
    /// </summary>
    public partial class UpdateProgressWindow : Window
    {
        public UpdateProgressWindow()
        {
            InitializeComponent();
        }

        public void SetProgress(int percent, string text)
        {
            progressBar.Value = percent;
            statusText.Text = text;
        }
    }
}
