using System.Windows;
using System.Windows.Controls;
using Scorpion.Controls.Configurations;

namespace Scorpion.Controls.Configurations
{
	public partial class CutoffControl : UserControl
	{
		public CutoffControl()
		{
			InitializeComponent();

			// The toolbar binds to the current controller and is refreshed whenever it changes. It
			// is null while no controller is open.
			ControllerManager.ControllerChanged += (sender, args) => toolBar.DataContext = ControllerManager.Controller;
			DataContext = ControllerManager.ConfigurationDescriptor;
			toolBar.DataContext = ControllerManager.Controller;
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
