using System.Windows;
using System.Windows.Controls;

namespace Scorpion.Controls.Configurations
{
    /// <summary>
    /// Interaction logic for TurboControl.xaml
    /// </summary>
    public partial class TurboControl : UserControl
    {
        public TurboControl()
        {
            InitializeComponent();
            // Every controller change rebinds the toolbar to the manager's current controller.
            ControllerManager.ControllerChanged += (sender, args) =>
            {
                this.toolBar.DataContext = ControllerManager.Controller;
            };

            DataContext = ControllerManager.ConfigurationDescriptor;
            // The toolbar starts with the current controller, if any, instead of inheriting the
            // configuration descriptor set just above.
            this.toolBar.DataContext = ControllerManager.Controller;
        }

        private void reloadButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerManager.LoadConfiguration(Window.GetWindow(this));;
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerManager.SaveConfiguration(Window.GetWindow(this));
        }

        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerManager.ResetConfiguration(Window.GetWindow(this));
        }
    }
}
