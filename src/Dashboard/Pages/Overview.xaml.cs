/*
 * Code-behind for the dashboard overview page. One button opens a website through the shell, and
 * the scan button switches pages by moving the main window's sidebar selection.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview : Page
    {
        public Overview()
        {
            InitializeComponent();

        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.miralor.com");
        }

        private void OpenUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url)
            {
               UseShellExecute = true 
            });
        }

      


        /// <summary>
        /// Index 1 is the sidebar's second entry. The application's main window must be a
        /// MainWindow, because the as-cast otherwise gives null.
        /// </summary>
        private void ScanButton_MouseUp(object sender, RoutedEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).sidebar.SelectedIndex = 1;
        }
    }
}
