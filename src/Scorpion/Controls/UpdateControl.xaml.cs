/*
 * Lists firmware updates for the current controller and lets the user install or purchase them,
 * and on newer Windows offers a button that launches a driver test elevated. A check click asks
 * ControllerManager for available updates and turns each one into a Firmware row in _updates,
 * which the table displays. Install asks for confirmation, passes the button's CommandParameter to
 * ControllerManager, then re-runs the check so the rows show the new state. Every controller
 * change empties the list so rows from a previous controller are not left on screen.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Scorpion.Lib;
using System.Diagnostics;
using Scorpion.Properties;

namespace Scorpion.Controls
{
	/// <summary>
	/// Interaction logic for UpdateControl.xaml
	/// </summary>
	public partial class UpdateControl : UserControl
	{
		/// <summary>
		/// Table rows shared by the handlers; each check clears and refills it, and the
		/// controller-change handler empties it.
		/// </summary>
		readonly Lib.ObservableCollectionEx<Firmware> _updates = new Lib.ObservableCollectionEx<Firmware>(null);

		public UpdateControl()
		{
			InitializeComponent();
			var os = Environment.OSVersion;             
			if (os.Platform == PlatformID.Win32NT) 
			{                 
				// The Driver Test button only appears on Windows NT versions reporting 6.2 or
				// above; for example 6.1 stays hidden while 6.2, 6.3 and 10.0 show it.
				if (os.Version >= new Version(6, 2))
				{
					this.vlinkButton.Visibility = Visibility.Visible;
            	} 
			} 

			this.updTable.ItemsSource = _updates;
			ControllerManager.ControllerChanged += (sender, args) => _updates.Clear();
		}

		public class Firmware
		{
            public string Name { get; set; }
            public string Desc { get; set; }
            public string Ver { get; set; }
            public string Style { get; set; }
		    /// <summary>
		    /// Row colour name derived from Style: "INSTALLED" gives LightBlue, "PURCHASED" or
		    /// "FREE" give LightGreen, and anything else, null included, falls to LightCoral.
		    /// </summary>
		    public string Color
		    {
                get
                {
                    switch (Style)
                    {
                        case "INSTALLED":
                            return System.Drawing.Color.LightBlue.Name;
                        case "PURCHASED":
                        case "FREE":
                            return System.Drawing.Color.LightGreen.Name;
                        default:
                            return System.Drawing.Color.LightCoral.Name;
                    }
                }
		    }
            public bool CanInstall { get; set; }
            public bool CanPurchase { get; set; }
            public string Info { get; set; }
            public string Url { get; set; }
        }

		private void CheckFirmare_Click(object sender, RoutedEventArgs e)
		{
			_updates.Clear();
			foreach (FirmwareUpdate u in ControllerManager.CheckFirmware(Window.GetWindow(this)))
			{
			    // A row is marked INSTALLED when its version string equals the controller's
			    // configured version as text; otherwise the update's own Info text becomes the
			    // style.
			    string style = u.Ver.Equals(ControllerManager.Controller.Configuration.version.ToString()) ? "INSTALLED" : u.Info;
				// The style also forms the resource key, e.g. "FirmwareInfoINSTALLED";
				// ResourceManager.GetString returns null when no such key exists, leaving Info
				// empty.
				_updates.Add(new Firmware()
				{
                    Name = u.Name,
                    Desc = u.Desc,
                    Ver = u.Ver,
                    Style = style,
					CanInstall = (u.Purchased), 
                    CanPurchase = !u.Purchased,
					Info = Properties.Resources.ResourceManager.GetString("FirmwareInfo" + style),
					Url = u.Url
				});
			}
		}

	    private void vlinkButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string location = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // The settings entry is picked by OS bitness and resolved against the entry
                // assembly's folder.
                string driverTestApp = System.Environment.Is64BitOperatingSystem ? Settings.Default.VLinkDrvTest64 : Settings.Default.VLinkDrvTest32;
				driverTestApp = Path.Combine(location, driverTestApp);

                string windowsFolder = Environment.GetEnvironmentVariable("WINDIR");
			    string systemCmd = System.Environment.Is64BitOperatingSystem ? Settings.Default.VLinkDrvTest64Cmd : Settings.Default.VLinkDrvTest32Cmd;
                // The command interpreter is taken from WINDIR and given /C with the quoted tool
                // path so paths with spaces survive; the runas verb asks Windows for elevation.
                systemCmd = Path.Combine(windowsFolder, systemCmd);
			    // Use ProcessStartInfo class
			    ProcessStartInfo startInfo = new ProcessStartInfo( systemCmd, "/C \"" + driverTestApp + "\"" )
			    { Verb = "runas" };
				Process.Start(startInfo);
			}
			catch (Exception ex)
			{
				// Any launch failure, including the user declining elevation, is logged instead of
				// propagating to the UI.
				Lib.TraceHelper.LogError(ControllerManager.Controller, ex.Message, ex);
			}
		}

		private void InstallFirmare_Click(object sender, RoutedEventArgs e)
		{
			var res = MessageBox.Show(Properties.Resources.AreYouSure, Properties.Resources.ActionConfirm, MessageBoxButton.YesNo);
			if (res != MessageBoxResult.Yes)
				return;

			ControllerManager.InstallFirmware(Window.GetWindow(this), (sender as Button).CommandParameter as string);
			// Re-running the check refreshes the rows so the newly installed version shows as
			// INSTALLED.
			CheckFirmare_Click(sender, e);
		}
		private void PurchaseFirmare_Click(object sender, RoutedEventArgs e)
		{
			// Unlike install, purchase does not refresh the list.
			ControllerManager.PurchaseFirmare(Window.GetWindow(this), (sender as Button).CommandParameter as string);
		}

	}
}
