/*
 * Backs the general configuration view: along with reload, save and reset through
 * ControllerManager, it moves configurations to and from XML files and applies saved templates.
 * The templates table is filled from Template.SearchTemplates and refreshed after each save to
 * file. Applying a template, by button or double-click, loads the selected template's file path
 * the same way a file picked in the open dialog is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Scorpion.Templates;

namespace Scorpion.Controls.Configurations
{
    /// <summary>
    /// Логика взаимодействия для CommonControl.xaml
    /// </summary>
    public partial class CommonControl
    {
        public CommonControl()
        {
            InitializeComponent();
            ControllerManager.ControllerChanged += (sender, args) =>
            {
                toolBar.DataContext = ControllerManager.Controller;
            };

            DataContext = ControllerManager.ConfigurationDescriptor;
            toolBar.DataContext = ControllerManager.Controller;
            // The template list is read once here and refreshed only in saveToFileButton_Click.
            templatesTable.ItemsSource = Templates.Template.SearchTemplates();
        }

        #region Обработка событий

        private void openFormFileButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts in the templates directory and lists only .xml files.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                AddExtension = true,
                InitialDirectory = Templates.Template.DIR,
                Filter = @"xml|*.xml"
            };

            // ShowDialog returns a nullable bool that is true when the user confirms a file and
            // false on cancel.
            bool? result = openFileDialog.ShowDialog();
            if (result.Value)
            {
                ControllerManager.LoadConfigurationFromXml(openFileDialog.FileName, Window.GetWindow(this));
            }
        }

        private void saveToFileButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                AddExtension = true,
                InitialDirectory = Templates.Template.DIR,
                Filter = @"xml|*.xml"

            };
            if (saveFileDialog.ShowDialog().Value)
            {
                ControllerManager.SaveConfigurationToXml(saveFileDialog.FileName, Window.GetWindow(this));
                // Searching again after the save lets the table include the file just written.
                templatesTable.ItemsSource = Templates.Template.SearchTemplates();
            }

        }

        private void applyTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected nothing happens; otherwise the row is cast to Template.
            if (templatesTable.SelectedItem != null)
            {
                Template template = (Template) templatesTable.SelectedItem;
                ControllerManager.LoadConfigurationFromXml(template.FilePath, Window.GetWindow(this));
            }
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

        private void templatesTable_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The apply handler reads the selection itself, so the null sender and fresh event
            // args passed here do not matter.
            applyTemplateButton_Click(null, new RoutedEventArgs());
        }
        #endregion
    }
}
