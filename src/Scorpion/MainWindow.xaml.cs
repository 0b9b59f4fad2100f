/*
 * Connects the window's buttons to the shared ControllerManager. The constructor makes the
 * DataContext follow whichever controller becomes current, installs a ControllerSerialListiner and
 * binds stockMode to a configuration value. The connect button either closes an open controller or
 * shows a modal connection dialog. It then saves the configuration values if a connection is open
 * and updates the status text. Closing the window and the quit button both await the controller's
 * close first.
 */
namespace Scorpion;

using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using Scorpion.Lib;
using Scorpion.Templates;
using Xceed.Wpf.Toolkit;

/// <summary>
/// Interaction logic for appwindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    private readonly ObservableCollection<Template> _templates = new();
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    public MainWindow()
    {
        InitializeComponent();
        // Bindings in the window switch to each new controller that ControllerManager reports.
        ControllerManager.ControllerChanged += (_, _) => { DataContext = ControllerManager.Controller; };
        ControllerManager.Listiner = new ControllerSerialListiner();
        this.stockMode.DataContext = ControllerManager.ConfigurationDescriptor.motor_type_is_modify;
    }

    protected override async void OnClosed(EventArgs e)
    {
        // Because this is async void, WPF regains control at the await, so cancellation and
        // base.OnClosed run only after CloseAsync completes.
        if (ControllerManager.Controller is not null)
            await ControllerManager.Controller.CloseAsync();
        this._cancellationTokenSource.Cancel();
        base.OnClosed(e);
    }

    private void connectButton_Click(object sender, RoutedEventArgs e)
    {
        // Open/close
        if (ControllerManager.Controller is not null && ControllerManager.Controller.IsOpen)
        {
            this.txtConnect.Text = Properties.Resources.Disconnecting;
            ControllerManager.Close(this);
        }
        else
        {
            this.txtConnect.Text = Properties.Resources.Connecting;
            new Dialogs.ConnectionDialog { Owner = this }.ShowDialog();
        }

        // If connection done, I save the last connection settings
        var isOpen = ControllerManager.Controller is not null && ControllerManager.Controller.IsOpen;
        // ShowDialog blocks until the dialog closes, so this check reflects the outcome of either
        // the close or the dialog.
        if (isOpen)
        {

            try
            {
                // save values changes
                ControllerManager.ConfigurationDescriptor.SaveValuesXml("", "");

            }
            catch (Exception ex)
            {
                // A failed save is logged and not rethrown, so the status text below still
                // updates.
                TraceHelper.LogError(ControllerManager.Controller, ex.Message, ex);
            }
        }

        // If the dialog is cancelled and no controller is open, the text shows Disconnected.
        this.txtConnect.Text = isOpen ? Properties.Resources.Connected : Properties.Resources.Disconnected;

    }

    private async void quitButton_Click(object sender, RoutedEventArgs e)
    {
        // Close the connection first
        if (ControllerManager.Controller is not null)
            await ControllerManager.Controller.CloseAsync();

        // Shut down the application
        this.Close();
    }
}
