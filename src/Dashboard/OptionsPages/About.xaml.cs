/*
 * Code-behind for the About options page. Each social-media button passes a fixed profile address
 * to OpenUrl, which opens it in the user's default browser. One other button only shows a message
 * box.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace miraLor.Dashboard.OptionsPages
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Page
    {
        public About()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Button clicked!");
        }

        private void Facebook_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.facebook.com/CCleaner");
        }

        private void Twitter_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://twitter.com/CCleaner");
        }

        private void YouTube_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.youtube.com/user/CCleaner");
        }

        private void Instagram_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.instagram.com/CCleaner");
        }

        /// <summary>
        /// UseShellExecute lets the shell open the address with its registered handler. Without it,
        /// Process.Start would try to run the URL as an executable file and fail.
        /// </summary>
        private void OpenUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
    }
}
