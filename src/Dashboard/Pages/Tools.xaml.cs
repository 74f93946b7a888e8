using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for Tools.xaml
    /// </summary>
    public partial class Tools : Page
    {
        /// <summary>
        /// No code-behind logic; the content comes from Tools.xaml.
        /// </summary>
        public Tools()
        {
            InitializeComponent();
        }
    }
}
