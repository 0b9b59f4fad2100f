/*
 * Backs a configuration view bound to ControllerManager's descriptor, with a toolbar tracking the
 * current controller. Besides reload, save and reset, which go to ControllerManager with the
 * hosting window, it can drop a custom curve and return curveControl to its default shape.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scorpion.Controls.Configurations
{
    /// <summary>
    /// Логика взаимодействия для BrakesCurveControl.xaml
    /// </summary>
    public partial class BrakesCurveControl
    {
        public BrakesCurveControl()
        {
            InitializeComponent();
            ControllerManager.ControllerChanged += (sender, args) =>
            {
                toolBar.DataContext = ControllerManager.Controller;
            };

            DataContext = ControllerManager.ConfigurationDescriptor;
            // Set to the current controller, or none, so the toolbar does not inherit the
            // descriptor.
            toolBar.DataContext = ControllerManager.Controller;
        }

        #region Обработка событий

        private void resetCurve_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared on the current controller's configuration before the curve
            // control resets, so a controller must be set when this runs.
            ControllerManager.Controller.Configuration.IsCustomBrakesCurve = false;
            curveControl.ResetCustomCurve();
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
        #endregion
    }
}
