/*
 * Code-behind for the settings page. Each selection change in its sidebar casts the selected item
 * to NavButton and navigates the inner frame to that button's Navlink.
 */
using miraLor.Dashboard.Menu;
using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Page
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void sidebar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NavButton navButton = sidebar.SelectedItem as NavButton;
            navframe.Navigate(navButton.Navlink);
        }
    }
}
