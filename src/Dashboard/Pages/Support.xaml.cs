using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for Support.xaml
    /// </summary>
    public partial class Support : Page
    {
        /// <summary>
        /// No code-behind logic; the content comes from Support.xaml.
        /// </summary>
        public Support()
        {
            InitializeComponent();
        }
    }
}
