using System.Windows;

namespace miraLor.Dashboard.Utility
{
    /// <summary>
    /// Asks whether to close a running browser so it can be scanned. SkipScan stays true unless
    /// the user chooses to close the browser, so closing the dialog skips it.
    /// </summary>
    public partial class Messagebox : Window
    {
        public bool SkipScan { get; private set; } = true;

        public Messagebox(string browserName)
        {
            InitializeComponent();
            messageText.Text = $"{browserName} is running. Close it to scan its data, or skip it.";
        }

        private void CloseBrowser_Click(object sender, RoutedEventArgs e)
        {
            SkipScan = false;
            Close();
        }

        private void Skip_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
