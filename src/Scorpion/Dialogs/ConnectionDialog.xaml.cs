/*
 * Runs a controller search when the window loads and again on each click of the search button,
 * then lists what it finds. On connect it builds the selected controller, opens it, stores it in
 * ControllerManager.Controller and ends the dialog with a true result. Both buttons are disabled
 * while a search or an open is running. On failure the message goes to the status text and the
 * trace log, and a controller that failed to open is disposed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Scorpion.Lib;

namespace Scorpion.Dialogs
{
    /// <summary>
    /// Searches for controllers with ControllerManager.Listiner and opens the one picked; a failure
    /// is shown in the dialog.
    /// </summary>
    public partial class ConnectionDialog : Window
    {
        public ConnectionDialog()
        {
            InitializeComponent();
            Loaded += async (sender, args) => await searchAsync();
        }

        private async Task searchAsync()
        {
            searchButton.IsEnabled = connectButton.IsEnabled = false;
            statusBlock.Text = Properties.Resources.Connecting;
            try
            {
                var found = (await ControllerManager.Listiner.SearchAsync()).ToList();
                controllersList.ItemsSource = found;
                // The first controller found is preselected so Connect can be used at once; with
                // none found, the selection is cleared.
                controllersList.SelectedIndex = found.Count > 0 ? 0 : -1;
                statusBlock.Text = found.Count > 0 ? string.Empty : "No controller found.";
            }
            catch (Exception ex)
            {
                statusBlock.Text = ex.Message;
                TraceHelper.LogError(this, ex.Message, ex);
            }
            searchButton.IsEnabled = true;
            // A failed search leaves the previous list and its selection in place, so Connect may
            // come back enabled for an earlier result.
            connectButton.IsEnabled = controllersList.SelectedItem != null;
        }

        private async void searchButton_Click(object sender, RoutedEventArgs e)
        {
            await searchAsync();
        }

        private async void connectButton_Click(object sender, RoutedEventArgs e)
        {
            var info = controllersList.SelectedItem as IControllerInfo;
            if (info == null)
                return;

            searchButton.IsEnabled = connectButton.IsEnabled = false;
            statusBlock.Text = Properties.Resources.Connecting;
            var controller = info.Create();
            try
            {
                await controller.OpenAsync();
                ControllerManager.Controller = controller;
                // Setting DialogResult closes a window shown with ShowDialog, which is why the
                // buttons are not re-enabled on this path.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                controller.Dispose();
                statusBlock.Text = ex.Message;
                TraceHelper.LogError(this, ex.Message, ex);
                searchButton.IsEnabled = connectButton.IsEnabled = true;
            }
        }
    }
}
