using System.Windows;
using System.Windows.Controls;

namespace Scorpion.Controls.Configurations
{
    /// <summary>
    /// Interaction logic for ThrottleControl.xaml
    /// </summary>
    public partial class ThrottleControl : UserControl
    {
        public ThrottleControl()
        {
            InitializeComponent();
            // The toolbar binds to the current controller and is rebound each time the manager
            // reports a controller change.
            ControllerManager.ControllerChanged += (sender, args)=>
            {
                this.toolBar.DataContext = ControllerManager.Controller;
            };

            DataContext = ControllerManager.ConfigurationDescriptor;
            // Set after the control's DataContext so that the toolbar does not inherit the
            // configuration descriptor; it gets the current controller, if any.
            this.toolBar.DataContext = ControllerManager.Controller;
        }

        private void calibrationButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the hosting window, which is null if the control is not inside a window.
            ControllerManager.CalibrationThrottleStick(Window.GetWindow(this));
        }

        private void reloadButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerManager.LoadConfiguration(Window.GetWindow(this));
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
