using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for AboutUs.xaml
    /// </summary>
    public partial class AboutUs : Page
    {
        /// <summary>
        /// No code-behind logic; the content comes from AboutUs.xaml.
        /// </summary>
        public AboutUs()
        {
            InitializeComponent();
        }
    }
}
