/*
 * Code-behind for the restore page. It creates one RestoreViewModel, exposes it as a property and
 * sets it as DataContext so the XAML bindings resolve against it.
 */
using miraLor.ViewModel;
using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for Restore.xaml
    /// </summary>
    public partial class Restore : Page
    {
        public RestoreViewModel RestoreViewModel { get; set; }
        public Restore()
        {
            InitializeComponent();
            RestoreViewModel = new RestoreViewModel();
            this.DataContext = RestoreViewModel;
        }


      

    }
}
