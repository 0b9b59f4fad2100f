using System.Windows;
using System.Windows.Controls;
using Scorpion.Controls.Configurations;

namespace Scorpion.Controls.Configurations
{
	public partial class ThrottleCurveControl : UserControl
	{
		public ThrottleCurveControl()
		{
			InitializeComponent();

			// The toolbar binds to the connected controller while the rest binds to the
			// descriptor. It starts with the current controller, null while none is open.
			ControllerManager.ControllerChanged += (sender, args) => toolBar.DataContext = ControllerManager.Controller;
			DataContext = ControllerManager.ConfigurationDescriptor;
			toolBar.DataContext = ControllerManager.Controller;
		}

		private void resetCurve_Click(object sender, RoutedEventArgs e)
		{
			// The flag on the device configuration is cleared before the chart resets, so both
			// agree the curve is derived from the factor.
			ControllerManager.Controller.Configuration.IsCustomThrottleCurve = false;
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
	}
}
