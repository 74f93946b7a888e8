/*
 * Code-behind for the system scan page. The constructor builds a ScanViewModel, keeps it in a
 * public property and makes it the DataContext, so the page's bindings run against that view
 * model.
 */
using miraLor.Dashboard.Utility.Services;
using miraLor.ViewModel;
using System.Windows;
using System.Windows.Controls;
namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for System_Scan.xaml
    /// </summary>
    public partial class System_Scan : Page
    {
        public ScanViewModel ScanViewModel { get; set; }
        public System_Scan()
        {
            InitializeComponent();
            ScanViewModel = new ScanViewModel();
            this.DataContext = ScanViewModel;

        }

        private async void RunCleaner_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
