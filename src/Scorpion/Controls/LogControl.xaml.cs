/*
 * Shows a controller's recorded log as a table and as three kinds of charts: six stacked tile
 * charts, one combined chart of the checked series, and a custom chart of any two chosen
 * quantities. Each view is rebuilt from ControllerManager.Controller by its own bind method, and
 * all of these methods take the same half-open start..end row range. After a log is loaded,
 * loadRoutine fills the filter combo box. Choosing an entry there sends its range to all four bind
 * methods, while a controller change rebinds only the charts, over the whole log. Zooming or
 * panning any tile chart is copied to the other five through OnZoom and OnPan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.Common.Auxiliary;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Win32;
using Scorpion.D3Charts;

namespace Scorpion.Controls
{
    public partial class LogControl : UserControl
    {
        /// <summary>
        /// The six tile charts are kept in one list so that clearing, fitting and the zoom and pan
        /// sync can loop over them. OnZoom and OnPan find the source chart in this list by Equals
        /// and skip it.
        /// </summary>
        private readonly List<Microsoft.Research.DynamicDataDisplay.ChartPlotter> _charts;

        public LogControl()
        {
            InitializeComponent();
            // The list is filled after InitializeComponent because the named chart fields are
            // assigned there and would still be null before it.
            _charts = new List<Microsoft.Research.DynamicDataDisplay.ChartPlotter> { rpmChart, throttleChart, voltageInputChart, currentChart, temperatureChart, motorTemperatureChart };
            foreach (var chart in _charts)
            {
                // The chart zooms itself first; OnZoom then brings the other charts along.
                chart.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnZoom), true);
                // Panning events from each chart's mouse navigation go to OnPan, which mirrors
                // them onto the other charts.
                chart.MouseNavigation.Panning += OnPan;
            }

            // Both axis boxes offer the same list of converters, so the custom chart can plot any
            // listed quantity against any other.
            xAxisComboBox.ItemsSource = ValueConverter.All;
            yAxisComboBox.ItemsSource = ValueConverter.All;

            // The handler rebinds the charts whenever the active controller changes. The
            // constructor itself fills only the table, so the charts stay empty until that event
            // or a filter selection.
            ControllerManager.ControllerChanged += OnControllerChanged;
            bindTableSource();
        }

        /// <summary>
        /// Fills the grid with the rows in start..end of the current controller's Log, or with
        /// nothing when there is no controller. The selection is cleared first so that no item from
        /// the old source stays selected. The records counter shows the size of the whole log, not
        /// of the filtered range.
        /// </summary>
        private void bindTableSource(int start = 0, int end = int.MaxValue)
        {
            logTable.SelectedItem = null;

            if (ControllerManager.Controller != null)
            {
                // The filter range is half-open: rows run from start up to but not including end.
                // For example, a filter tag of "10:25" shows 15 rows, indexes 10 to 24. With the
                // defaults, Take(int.MaxValue - 0) returns the whole log.
                logTable.ItemsSource = ControllerManager.Controller.Log.Skip(start).Take(end - start).ToList();
                recordsTextBlock.Text = string.Format("Records: {0}", ControllerManager.Controller.Log.Count);
            }
            else
            {
                // Without a controller the grid is emptied and the counter reads zero, so rows
                // from an earlier controller do not linger.
                logTable.ItemsSource = Enumerable.Empty<LogItem>();
                recordsTextBlock.Text = string.Format("Records: {0}", 0);
            }
        }

        /// <summary>
        /// Rebuilds the six tile charts for the start..end range. Each chart first loses every
        /// user-added element and gets a fresh cursor readout, so repeated calls do not stack old
        /// graphs. For each quantity it adds the value line, drawn 2 wide in the color from the
        /// settings, plus dashed min and max lines. Each of the three lines comes from its own
        /// LogChartData over the same log and range, differing only in Boundary.
        /// </summary>
        private void bindTileChartsSources(int start = 0, int end = int.MaxValue)
        {
            foreach (var c in _charts)
            {
                c.RemoveUserElements();

                // The x values are milliseconds, so the cursor shows them as a time span; for
                // example, x = 61500 shows as 0:01:01.5.
                c.AddChild(new CursorCoordinateGraph { XTextMapping = x => TimeSpan.FromMilliseconds(x).ToString("g") });
            }

            // With no controller the charts keep only the cursor readout.
            if (ControllerManager.Controller != null)
            {
                // Rpm chart
                var rpmLogData = new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Rpm, Dispatcher, start, end);
                rpmLogData.ToLineGraph(rpmChart, Properties.Settings.Default.RpmChartColor, 2, "RPM");
                // The dashed black lines mark the minimum and maximum of the series over the same
                // start..end range.
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Rpm, Dispatcher, start, end) { Boundary = "ymin" }.AddLineGraph(rpmChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Min"));
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Rpm, Dispatcher, start, end) { Boundary = "ymax" }.AddLineGraph(rpmChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Max"));

                // Throttle chart
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Throttle, Dispatcher, start, end).ToLineGraph(throttleChart, Properties.Settings.Default.ThrottleChartColor, 2, "Throttle, %");
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Throttle, Dispatcher, start, end) { Boundary = "ymin" }.AddLineGraph(throttleChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Min"));
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Throttle, Dispatcher, start, end) { Boundary = "ymax" }.AddLineGraph(throttleChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Max"));

                // Voltage chart
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher, start, end).ToLineGraph(voltageInputChart, Properties.Settings.Default.VoltageInputChartColor, 2, "Input voltage, V");
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher, start, end) { Boundary = "ymin" }.AddLineGraph(voltageInputChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Min"));
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher, start, end) { Boundary = "ymax" }.AddLineGraph(voltageInputChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Max"));

                // Current chart
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Current, Dispatcher, start, end).ToLineGraph(currentChart, Properties.Settings.Default.CurrentChartColor, 2, "Current, A");
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Current, Dispatcher, start, end) { Boundary = "ymin" }.AddLineGraph(currentChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Min"));
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Current, Dispatcher, start, end) { Boundary = "ymax" }.AddLineGraph(currentChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Max"));

                // Temperature chart
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Temperature, Dispatcher, start, end).ToLineGraph(temperatureChart, Properties.Settings.Default.TemperatureChartColor, 2, "Temperature, °C");
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Temperature, Dispatcher, start, end) { Boundary = "ymin" }.AddLineGraph(temperatureChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Min"));
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Temperature, Dispatcher, start, end) { Boundary = "ymax" }.AddLineGraph(temperatureChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Max"));

                // Motor temperature chart
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher, start, end).ToLineGraph(motorTemperatureChart, Properties.Settings.Default.MotorTemperatureChartColor, 2, "Motor temperature, °C");
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher, start, end) { Boundary = "ymin" }.AddLineGraph(motorTemperatureChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Min"));
                new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher, start, end) { Boundary = "ymax" }.AddLineGraph(motorTemperatureChart, new Pen(new SolidColorBrush(Colors.Black), 1) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat }, new PenDescription("Max"));
            }
        }

        /// <summary>
        /// Rebuilds the combined chart from the checked series over start..end. When two or more
        /// boxes are checked, every series is created with YNormalize so they can share one y axis;
        /// a single series keeps its own scale. A box whose IsChecked is null counts as unchecked.
        /// The objects returned by ToLineGraph are collected in datas for the cursor readout.
        /// </summary>
        private void bindInOneChartsSources(int start = 0, int end = int.MaxValue)
        {
            inOneChart.RemoveUserElements();

            var datas = new List<LogChartData>();
            bool isCheckBoxCountMoreThanOne = false;

            if (ControllerManager.Controller != null)
            {
                // Check if two or more check boxes checked
                var checkBoxs = new[]
                {
                    rpmCheckBox.IsChecked,
                    throttleCheckBox.IsChecked,
                    voltageCheckBox.IsChecked,
                    currentCheckBox.IsChecked,
                    temperatureCheckBox.IsChecked,
                    motorTemperatureCheckBox.IsChecked,
                };

                // This count of checked boxes drives both YNormalize and the viewport chosen at
                // the end of the method.
                isCheckBoxCountMoreThanOne = checkBoxs.Count(x => x != null && (bool) x) > 1;

                // Rpm chart
                if (rpmCheckBox.IsChecked != null && (bool) rpmCheckBox.IsChecked)
                    datas.Add(new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Rpm, Dispatcher, start, end) { YNormalize = isCheckBoxCountMoreThanOne}.ToLineGraph(inOneChart, Properties.Settings.Default.RpmChartColor, 2, Properties.Resources.RPM));

                // Throttle chart
                if (throttleCheckBox.IsChecked != null && (bool) throttleCheckBox.IsChecked)
                    datas.Add(new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Throttle, Dispatcher, start, end) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Properties.Settings.Default.ThrottleChartColor, 2, Properties.Resources.Throttle));

                // Voltage chart
                if (voltageCheckBox.IsChecked != null && (bool) voltageCheckBox.IsChecked)
                    datas.Add(new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher, start, end) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Properties.Settings.Default.VoltageInputChartColor, 2, Properties.Resources.InputVoltageV));

                // Current chart
                if (currentCheckBox.IsChecked != null && (bool) currentCheckBox.IsChecked)
                    datas.Add(new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Current, Dispatcher, start, end) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Properties.Settings.Default.CurrentChartColor, 2, Properties.Resources.CurrentA));

                // Temperature chart
                if (temperatureCheckBox.IsChecked != null && (bool) temperatureCheckBox.IsChecked)
                    datas.Add(new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.Temperature, Dispatcher, start, end) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Properties.Settings.Default.TemperatureChartColor, 2, Properties.Resources.TemperatureC));

                // Motor temperature chart
                if (motorTemperatureCheckBox.IsChecked != null && (bool) motorTemperatureCheckBox.IsChecked)
                    datas.Add(new LogChartData(ControllerManager.Controller.Log, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher, start, end) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Properties.Settings.Default.MotorTemperatureChartColor, 2, Properties.Resources.MotorTemperatureC));
            }

            // With more than one series, the cursor's y text lists each series' name together with
            // y multiplied by that series' YMax - YMin divided by 100. For example, at y = 50 a
            // series with YMin 0 and YMax 8000 reads 4000. With one series or none the mapping is
            // null.
            inOneChart.AddChild(
                new CursorCoordinateGraph
                {
                    XTextMapping = x => TimeSpan.FromMilliseconds(x).ToString("g"),
                    YTextMapping = datas.Count > 1
                            ? y =>
                              {
                                  var builder = new StringBuilder();

                                  foreach (var data in datas)
                                      builder.AppendFormat("{0}: {1}, ", data.GrpahName, Math.Round((data.YMax - data.YMin)/100*y, 2));

                                  // This drops the trailing comma and space left by the last
                                  // AppendFormat. The builder is never empty here because the
                                  // mapping is used only when datas holds more than one item.
                                  builder.Length -= 2;

                                  return builder.ToString();
                              }
                            : (Func<double,string>)null
                });

            // The normalized view shows x from 0 to 60000 ms, which is the first minute, and y
            // from -100 to 100. Otherwise the chart fits itself to its data.
            if (isCheckBoxCountMoreThanOne)
                inOneChart.Viewport.Visible = new DataRect(0, -100, 60000, 200);
            else
                inOneChart.FitToView();
        }

        /// <summary>
        /// Plots the chosen y quantity against the chosen x quantity over start..end. Nothing is
        /// plotted until there is a controller and both combo boxes have a selection. The cursor
        /// graph is added with no text mappings and is present even on an empty chart.
        /// </summary>
        private void bindCustomChartsSources(int start = 0, int end = int.MaxValue)
        {
            customChart.RemoveUserElements();

            if (ControllerManager.Controller != null
                && xAxisComboBox.SelectedItem != null
                && yAxisComboBox.SelectedItem != null)
            {
                var xValueConverter = (ValueConverter)xAxisComboBox.SelectedItem;
                var yValueConverter = (ValueConverter)yAxisComboBox.SelectedItem;

                // The legend entry joins the x and y converter names with a dash.
                new LogChartData(ControllerManager.Controller.Log, xValueConverter, yValueConverter, Dispatcher, start, end).ToLineGraph(customChart, Properties.Settings.Default.CustomChartColor, 2, string.Format("{0} - {1}", xValueConverter.Name, yValueConverter.Name));
            }

            customChart.Children.Add(new CursorCoordinateGraph());
        }

        /// <summary>
        /// Rebinds the table to the whole log and rebuilds the filter list from LogEx. The list
        /// starts with the all-records item, already selected, and when LogEx has no filters that
        /// item is the only entry. Otherwise the first and last LogEx items are added as outer
        /// bounds, and each pair of neighbouring bounds becomes one entry. The method expects
        /// ControllerManager.Controller to be set.
        /// </summary>
        private void loadRoutine()
        {
            bindTableSource();

            logFilter.Items.Clear();

            logFilter.Items.Add(new ComboBoxItem { Content = Properties.Resources.AllRecords, IsSelected = true });

            var filters = ControllerManager.Controller.LogEx.Filters.ToList();

            if (!filters.Any())
                return;

            var collection = ControllerManager.Controller.LogEx;

            var first = collection.First();
            var last = collection.Last();

            // Contains and IndexOf both go by the items' equality, so a filter that is already the
            // first or last item is not added twice.
            if (!filters.Contains(first))
                filters.Insert(0, first);

            if (!filters.Contains(last))
                filters.Add(last);

            // For example, in a log of 41 items with filters at indexes 10 and 25, the bounds are
            // 0, 10, 25 and 40. These give three entries, tagged 0:10, 10:25 and 25:40.
            for (var i = 0; i < filters.Count - 1; i++)
            {
                var start = filters[i];
                var end = filters[i + 1];

                // The cast truncates, so a segment of 12.9 seconds is shown as 12.
                var interval = (int)(end.Time - start.Time).TotalSeconds;

                // The tag holds the start and end indexes for OnFilterSelected to parse. The
                // visible text holds the start index and the segment length in seconds.
                logFilter.Items.Add(new ComboBoxItem { Tag = string.Format("{0}:{1}", collection.IndexOf(start), collection.IndexOf(end)), Content = string.Format("{0}:{1}", collection.IndexOf(start), interval) });
            }
        }

        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            // loadRoutine runs after LoadLog so that the table and filter list reflect the log
            // just loaded.
            ControllerManager.LoadLog(Window.GetWindow(this));

            loadRoutine();
        }

        /// <summary>
        /// Empties the filter list, including the all-records item, and rebinds the table to the
        /// log as it stands after the clear. The charts are not rebuilt here.
        /// </summary>
        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerManager.ClearLog(Window.GetWindow(this), false);

            logFilter.Items.Clear();

            bindTableSource();
        }

        /// <summary>
        /// Asks for confirmation and calls ClearLog with true only on Yes. Unlike the other clear
        /// button, it rebinds neither the table nor the filter list.
        /// </summary>
        private void clearHwButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(Properties.Resources.AreYouSure, Properties.Resources.ActionConfirm, MessageBoxButton.YesNo);

            if (result != MessageBoxResult.Yes)
                return;

            ControllerManager.ClearLog(Window.GetWindow(this), true);
        }

        /// <summary>
        /// Exports the rows currently in the grid, so with a filter selected only that range is
        /// written, not the whole log. AddExtension appends .csv to a name typed without it.
        /// </summary>
        private void saveAsCsvButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                AddExtension = true,
                Filter = @"csv|*.csv",
            };

            if ((bool)dialog.ShowDialog())
                ControllerManager.SaveAsCsv(dialog.FileName, logTable.ItemsSource.Cast<LogItem>().ToArray(), Window.GetWindow(this));
        }

        private void loadFromCsvButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                AddExtension = true,
                Filter = @"csv|*.csv",
            };

            if ((bool)dialog.ShowDialog())
            {
                // LogEx is emptied before LoadFromCsv fills it. loadRoutine then rebuilds the
                // table and filter list from the new contents.
                ControllerManager.Controller.LogEx.Clear();
                ControllerManager.LoadFromCsv(dialog.FileName, ControllerManager.Controller.LogEx, Window.GetWindow(this));

                loadRoutine();
            }
        }

        /// <summary>
        /// Fits each tile chart to its own data, which also undoes any synced zoom or pan.
        /// </summary>
        private void tileTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var c in _charts)
                c.FitToView();
        }

        private void inOneTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            inOneChart.FitToView();
        }

        private void customTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            customChart.FitToView();
        }

        private void inOneChartCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Rebuilds the combined chart over the whole log, not over the range of the selected
            // filter.
            bindInOneChartsSources();
        }

        private void axisComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Rebuilds the custom chart over the whole log when an axis selection changes.
            bindCustomChartsSources();
        }

        /// <summary>
        /// Handles wheel events from every tile chart. The sender is the chart that received the
        /// event, and a sender that is not a ChartPlotter is ignored.
        /// </summary>
        private void OnZoom(object sender, MouseWheelEventArgs e)
        {
            var plotter = sender as Microsoft.Research.DynamicDataDisplay.ChartPlotter;

            if (plotter == null)
                return;

            foreach (var c in _charts)
            {
                if (!c.Equals(plotter))
                {
                    // The mouse position is taken relative to the source chart and then turned
                    // into data coordinates through each target chart's own transform. Each target
                    // therefore zooms about its own matching point rather than the source's data
                    // values.
                    var center = e.GetPosition(plotter).ScreenToViewport(c.Viewport.Transform);
                    // One wheel notch is Delta 120, so a single notch gives a factor of 1.2, two
                    // notches give 1.44 and part of a notch less than 1.2.
                    var factor = Math.Pow(1.2, Math.Abs(-e.Delta/ 120.0));

                    // Wheel up gives a positive Delta, so -Delta is negative and the factor is
                    // inverted. One notch up gives about 0.833 and one notch down gives 1.2, and
                    // the visible rectangle is scaled by this factor about the center.
                    if (-e.Delta < 0)
                        factor = 1 / factor;

                    c.Viewport.Visible = c.Viewport.Visible.Zoom(center, factor);
                }
            }
        }

        /// <summary>
        /// Repeats a pan of one tile chart on the other five. The pan arrives in the source chart's
        /// data units, so it is first turned into a fraction of the source's visible size. That
        /// fraction is then applied to each target's own width and height, which keeps charts with
        /// different y units moving by the same share of their view.
        /// </summary>
        private void OnPan(object sender, PanningEventArgs e)
        {
            var nav = sender as MouseNavigation;

            if (nav == null)
                return;

            var plotter = nav.Plotter as Microsoft.Research.DynamicDataDisplay.ChartPlotter;

            if (plotter == null)
                return;

            var visible = plotter.Viewport.Visible;

            var panX = e.Pan.X;
            var panY = e.Pan.Y;

            foreach (var c in _charts)
            {
                if (!c.Equals(plotter))
                {
                    var p = c.Viewport.Visible;

                    var location = p.Location;

                    // For example, a pan of 1000 on a source 10000 wide is 10%, so a target 20000
                    // wide moves by 2000.
                    var deltaX = p.Width * (panX / visible.Width);
                    var deltaY = p.Height * (panY / visible.Height);

                    // Only the location changes; width and height are kept, so panning never zooms
                    // the other charts.
                    c.Viewport.Visible = new DataRect(location.X + deltaX, location.Y + deltaY, p.Width, p.Height);
                }
            }
        }

        /// <summary>
        /// Applies the selected filter range to the table and to all three chart views. When
        /// nothing is selected, the full range is used.
        /// </summary>
        private void OnFilterSelected(object sender, SelectionChangedEventArgs e)
        {
            var item = ((ComboBoxItem)logFilter.SelectedItem);

            int start = 0;
            int end = int.MaxValue;

            if (item != null && item.Tag != null)
            {
                // The tag has the "start:end" form written by loadRoutine. The "all records" item
                // has no tag, so the default full range is used.
                var values = ((string)item.Tag).Split(':');

                // int.Parse expects the numeric form written by loadRoutine, and a tag in any
                // other form throws here.
                start = int.Parse(values[0]);
                end = int.Parse(values[1]);
            }

            bindTableSource(start, end);
            bindTileChartsSources(start, end);
            bindInOneChartsSources(start, end);
            bindCustomChartsSources(start, end);
        }

        /// <summary>
        /// Makes the new controller the data context for the XAML bindings and rebinds every chart
        /// view to the whole log. The table and the filter list are left as they were.
        /// </summary>
        private void OnControllerChanged(object sender, EventArgs args)
        {
            DataContext = ControllerManager.Controller;

            bindTileChartsSources();
            bindInOneChartsSources();
            bindCustomChartsSources();
        }
    }
}
