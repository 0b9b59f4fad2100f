using System.Windows;
using System.Windows.Controls;

namespace Scorpion.Controls.Configurations
{
    /// <summary>
    /// Логика взаимодействия для BatteryControl.xaml
    /// </summary>
    public partial class BatteryControl
    {
        /// <summary>
        /// Page for battery settings; fields bind to the shared descriptor, and the toolbar binds
        /// to the current controller.
        /// </summary>
        public BatteryControl()
        {
            InitializeComponent();
            // The handler is never removed, so the static event holds this page for the whole run.
            ControllerManager.ControllerChanged += (sender, args) =>
            {
                toolBar.DataContext = ControllerManager.Controller;
            };

            DataContext = ControllerManager.ConfigurationDescriptor;
            // Set so the toolbar does not inherit the descriptor; it gets the current controller,
            // if any, and a new one whenever ControllerChanged fires.
            toolBar.DataContext = ControllerManager.Controller;
        }

        #region Обработка событий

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
