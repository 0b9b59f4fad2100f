using System.Windows;
using System.Windows.Controls;

namespace Scorpion.Controls.Configurations
{
    /// <summary>
    /// Логика взаимодействия для BoostControl.xaml
    /// </summary>
    public partial class BoostControl
    {
        /// <summary>
        /// Page for boost settings; its fields bind to the shared configuration descriptor, and the
        /// toolbar binds to the current controller.
        /// </summary>
        public BoostControl()
        {
            InitializeComponent();
            // The handler is never removed, so ControllerManager keeps this page alive for the
            // life of the application.
            ControllerManager.ControllerChanged += (sender, args) =>
                {
                    toolBar.DataContext = ControllerManager.Controller;
                };

            DataContext = ControllerManager.ConfigurationDescriptor;
            // The toolbar gets the current controller, or none, since the line above would
            // otherwise hand it the descriptor by inheritance.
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
