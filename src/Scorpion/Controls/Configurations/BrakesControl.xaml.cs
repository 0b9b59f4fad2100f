/*
 * Backs a configuration view whose content binds to ControllerManager's shared configuration
 * descriptor, while its toolbar follows whichever controller ControllerManager currently holds.
 * Each toolbar button hands the window hosting this control to ControllerManager to reload, save
 * or reset the configuration.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scorpion.Controls.Configurations
{
    /// <summary>
    /// Логика взаимодействия для BrakesControl.xaml
    /// </summary>
    public partial class BrakesControl
    {

        public BrakesControl()
        {
            InitializeComponent();
            // The handler rereads the static Controller instead of using the event arguments.
            ControllerManager.ControllerChanged += (sender, args) =>
            {
                toolBar.DataContext = ControllerManager.Controller;
            };
            
            DataContext = ControllerManager.ConfigurationDescriptor;
            // The toolbar gets the current controller, or none until one exists, instead of
            // inheriting the descriptor.
            toolBar.DataContext = ControllerManager.Controller;
        }

        #region Обработка событий

        private void reloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow returns the window containing this control, or null if it is not
            // hosted in one.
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
