/*
 * Shows the about panel and writes the assembly's version into its text block, which exists only
 * once InitializeComponent has run.
 */
using System.Windows.Controls;

namespace Scorpion.Controls
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>
    public partial class AboutControl : UserControl
    {
        public AboutControl()
        {
            InitializeComponent();
            versionBlock.Text = "Version " + typeof(AboutControl).Assembly.GetName().Version;
        }
    }
}
