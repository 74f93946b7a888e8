using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for Update.xaml
    /// </summary>
    public partial class Update : Page
    {
        /// <summary>
        /// No code-behind logic; the content comes from Update.xaml.
        /// </summary>
        public Update()
        {
            InitializeComponent();
        }
    }
}
