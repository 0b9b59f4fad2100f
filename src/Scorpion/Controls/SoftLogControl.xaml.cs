/*
 * Shows the current controller's soft log as a table and as three kinds of chart: six tile charts
 * that each plot one value against time with dashed Min and Max lines, one chart that overlays the
 * checked values, and a custom chart that plots any chosen value against another. The constructor
 * fills only the table. All charts are rebuilt when ControllerManager raises ControllerChanged,
 * the overlay chart again when a check box is checked, and the custom chart when an axis selection
 * changes. Each rebuild removes the chart's user elements before adding new graphs and a cursor
 * overlay. A wheel zoom or a pan on any tile chart is repeated on the other tile charts so they
 * stay aligned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.Common.Auxiliary;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Win32;
using Scorpion.D3Charts;
using Scorpion.Properties;
using Math = System.Math;
using TimeSpan = System.TimeSpan;

namespace Scorpion.Controls
{
    public partial class SoftLogControl
    {
        /// <summary>
        /// Kept as one shared empty array so the table always has an array source when no
        /// controller is attached; the CSV export casts ItemsSource to LogItem[] and relies on
        /// this.
        /// </summary>
        private readonly LogItem[] _emptyLogSource;
        /// <summary>
        /// The six tile charts; OnZoom and OnPan walk this list and skip the chart that raised the
        /// event.
        /// </summary>
        private readonly List<ChartPlotter> _charts;

        public SoftLogControl()
        {
            InitializeComponent();
            _emptyLogSource = new LogItem[0];
            // Must follow InitializeComponent, since the named chart elements are assigned there.
            _charts = new List<ChartPlotter> { rpmChart, throttleChart, voltageInputChart, currentChart, temperatureChart, motorTemperatureChart };
            foreach (var chart in _charts)
            {
                // The chart zooms itself first; OnZoom then brings the other charts along.
                chart.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnZoom), true);
                // Panning on any tile chart is passed to OnPan, which shifts the others by the
                // same fraction of their width and height.
                chart.MouseNavigation.Panning += OnPan;
            }

            // Both boxes list the same converters, so the custom chart can plot any value against
            // any value, including itself.
            xAxisComboBox.ItemsSource = ValueConverter.All;
            yAxisComboBox.ItemsSource = ValueConverter.All;

            // Charts stay empty until this event first fires, because the constructor binds only
            // the table.
            ControllerManager.ControllerChanged += OnControllerChanged;
            bindTableSource();
        }

        private void bindTableSource()
        {
            if (ControllerManager.Controller != null)
            {
                // ToArray takes a snapshot, so the table and its record count do not follow later
                // log entries until the refresh button rebinds.
                var logData = ControllerManager.Controller.SoftLog.ToArray();

                logTable.ItemsSource = logData;
                recordsTextBlock.Text = string.Format(Properties.Resources.Records1, logData.Length);
            }
            else
            {
                logTable.ItemsSource = _emptyLogSource;
                recordsTextBlock.Text = string.Format(Properties.Resources.Records1, 0);
            }
        }

        /// <summary>
        /// Rebuilds all six tile charts; with no controller each chart keeps only its cursor
        /// overlay.
        /// </summary>
        private void bindTileChartsSources()
        {
            foreach (var chart in _charts)
            {
                // Clearing first keeps graphs from earlier controller changes from stacking on top
                // of the new ones.
                chart.RemoveUserElements();
                chart.AddChild(new CursorCoordinateGraph
                {
                    XTextMapping = x => TimeSpan.FromMilliseconds(x).ToString("g"),
                });
            }
            if (ControllerManager.Controller != null)
            {
                // Each value gets three data objects over the same log: the coloured main line,
                // then copies with Boundary set to "ymin" and "ymax", drawn as 1-pixel black
                // dashed lines named Min and Max.
                new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Rpm, Dispatcher).ToLineGraph(rpmChart, Settings.Default.RpmChartColor, graphName: "RPM");
                rpmChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Rpm, Dispatcher) { Boundary = "ymin" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Min"));
                rpmChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Rpm, Dispatcher) { Boundary = "ymax" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Max"));

                // Throttle, input voltage, current, temperature and motor temperature repeat the
                // same three-line pattern on their own charts and colour settings.
                new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Throttle, Dispatcher).ToLineGraph(throttleChart, Settings.Default.ThrottleChartColor, graphName: Properties.Resources.Throttle);
                throttleChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Throttle, Dispatcher) { Boundary = "ymin" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Min"));
                throttleChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Throttle, Dispatcher) { Boundary = "ymax" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Max"));

                new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher).ToLineGraph(voltageInputChart, Settings.Default.VoltageInputChartColor, graphName: Properties.Resources.InputVoltageV);
                voltageInputChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher) { Boundary = "ymin" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Min"));
                voltageInputChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher) { Boundary = "ymax" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Max"));

                new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Current, Dispatcher).ToLineGraph(currentChart, Settings.Default.CurrentChartColor, graphName: Properties.Resources.CurrentA);
                currentChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Current, Dispatcher) { Boundary = "ymin" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Min"));
                currentChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Current, Dispatcher) { Boundary = "ymax" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Max"));

                new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Temperature, Dispatcher).ToLineGraph(temperatureChart, Settings.Default.TemperatureChartColor, graphName: Properties.Resources.TemperatureC);
                temperatureChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Temperature, Dispatcher) { Boundary = "ymin" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Min"));
                temperatureChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Temperature, Dispatcher) { Boundary = "ymax" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Max"));

                // Motor temperature is the last tile chart; its colour comes from
                // MotorTemperatureChartColor.
                new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher).ToLineGraph(motorTemperatureChart, Settings.Default.MotorTemperatureChartColor, graphName: Properties.Resources.MotorTemperatureC);
                motorTemperatureChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher) { Boundary = "ymin" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Min"));
                motorTemperatureChart.AddLineGraph(
                    new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher) { Boundary = "ymax" },
                    new Pen(new SolidColorBrush(Colors.Black), 1.0) { DashStyle = DashStyles.Dash, DashCap = PenLineCap.Flat },
                    new PenDescription("Max"));
            }
        }

        /// <summary>
        /// Rebuilds the overlay chart from the six check boxes and records each added series so the
        /// cursor can report a value for every one.
        /// </summary>
        private void bindInOneChartsSources()
        {
            inOneChart.RemoveUserElements();

            // ToLineGraph returns its LogChartData, so each added series lands here in check box
            // order.
            var datas = new List<LogChartData>();
            
            if (ControllerManager.Controller != null)
            {
                // Normalization is switched on only when two or more values are checked, so a
                // single series keeps its own units on the y axis.
                var isCheckBoxCountMoreThanOne = new[]
                {
                    rpmCheckBox.IsChecked,
                    throttleCheckBox.IsChecked,
                    voltageCheckBox.IsChecked,
                    currentCheckBox.IsChecked,
                    temperatureCheckBox.IsChecked,
                    motorTemperatureCheckBox.IsChecked,
                }.Count(x => x.HasValue && x.Value) > 1;

                // A null IsChecked from a three-state box counts as unchecked here and in the
                // count above.
                if (rpmCheckBox.IsChecked.HasValue && rpmCheckBox.IsChecked.Value)
                {
                    datas.Add(new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Rpm, Dispatcher) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Settings.Default.RpmChartColor, graphName: Properties.Resources.RPM));
                }

                if (throttleCheckBox.IsChecked.HasValue && throttleCheckBox.IsChecked.Value)
                {
                    datas.Add(new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Throttle, Dispatcher) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Settings.Default.ThrottleChartColor, graphName: Properties.Resources.Throttle));
                }

                if (voltageCheckBox.IsChecked.HasValue && voltageCheckBox.IsChecked.Value)
                {
                    datas.Add(new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.VoltageInput, Dispatcher) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Settings.Default.VoltageInputChartColor, graphName: Properties.Resources.InputVoltageV));
                }

                if (currentCheckBox.IsChecked.HasValue && currentCheckBox.IsChecked.Value)
                {
                    datas.Add(new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Current, Dispatcher) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Settings.Default.CurrentChartColor, graphName: Properties.Resources.CurrentA));
                }

                if (temperatureCheckBox.IsChecked.HasValue && temperatureCheckBox.IsChecked.Value)
                {
                    datas.Add(new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.Temperature, Dispatcher) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Settings.Default.TemperatureChartColor, graphName: Properties.Resources.TemperatureC));
                }

                if (motorTemperatureCheckBox.IsChecked.HasValue && motorTemperatureCheckBox.IsChecked.Value)
                {
                    datas.Add(new LogChartData(ControllerManager.Controller.SoftLog, ValueConverter.Time, ValueConverter.MotorTemperature, Dispatcher) { YNormalize = isCheckBoxCountMoreThanOne }.ToLineGraph(inOneChart, Settings.Default.MotorTemperatureChartColor, graphName: Properties.Resources.MotorTemperatureC));
                }
            }

            inOneChart.AddChild(new CursorCoordinateGraph
            {
                XTextMapping = x => TimeSpan.FromMilliseconds(x).ToString("g"),
                YTextMapping = datas.Count > 1 ? (y => {
                    var sb = new StringBuilder();
                    foreach (var data in datas)
                    {
                        // Each series' value is the cursor y times one hundredth of that series'
                        // YMax minus YMin; with YMin 0, YMax 6000 and y 25 this gives 60 × 25 =
                        // 1500.
                        sb.AppendFormat("{0}: {1}, ", data.GrpahName, Math.Round(((data.YMax - data.YMin) / 100.0) * y, 2));
                    }
                    // Drops the trailing ", " after the last entry; at least one entry always
                    // exists because this mapping is used only when datas.Count is above one.
                    sb.Length -= 2;
                    return sb.ToString();
                }) : (System.Func<double, string>) null,
            });
            // Fits the view to the new series so they are visible right after a check box change.
            inOneChart.FitToView();
        }

        private void bindCustomChartsSources()
        {
            customChart.RemoveUserElements();

            // Both axes must be chosen; until then the chart holds only the cursor overlay.
            if (ControllerManager.Controller != null && xAxisComboBox.SelectedItem != null && yAxisComboBox.SelectedItem != null)
            {
                var xConverter = (ValueConverter)xAxisComboBox.SelectedItem;
                var yConverter = (ValueConverter)yAxisComboBox.SelectedItem;
                var data = new LogChartData(ControllerManager.Controller.SoftLog, xConverter, yConverter, Dispatcher);

                // The graph name joins the two converter names, such as x name, a dash, then y
                // name.
                data.ToLineGraph(customChart, Settings.Default.CustomChartColor, graphName: string.Format("{0} - {1}", xConverter.Name, yConverter.Name));
            }

            // Uses the default cursor with no time mapping, because the x axis here may be any
            // value, not time.
            customChart.Children.Add(new CursorCoordinateGraph());
        }

        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            bindTableSource();
        }

        /// <summary>
        /// Saves the rows the table currently holds, which is the snapshot from the last bind, not
        /// the live log.
        /// </summary>
        private void saveAsCsvButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                AddExtension = true,
                Filter = "csv|*.csv",
            };
            // ShowDialog returns a nullable bool; the file is written only when the user confirms.
            if (dialog.ShowDialog().Value)
                ControllerManager.SaveAsCsv(dialog.FileName, (LogItem[])logTable.ItemsSource, Window.GetWindow(this));
        }

        /// <summary>
        /// Fits each tile chart to its own data; the charts are not aligned with each other
        /// afterwards.
        /// </summary>
        private void tileTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var chart in _charts)
                chart.FitToView();
        }

        private void inOneTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            inOneChart.FitToView();
        }

        private void customTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            customChart.FitToView();
        }

        /// <summary>
        /// Any checked box rebuilds the whole overlay chart, including the normalization choice and
        /// the cursor readout.
        /// </summary>
        private void inOneChartCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            bindInOneChartsSources();
        }

        private void axisComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            bindCustomChartsSources();
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            // Neither the table nor the charts are rebound here; the table keeps its old snapshot
            // until refresh.
            ControllerManager.ClearSoftLog();
        }
        
        private void OnZoom(object sender, MouseWheelEventArgs e)
        {
            // The handler is registered with handledEventsToo, so it acts only once the chart's
            // own navigation has handled the wheel, and then brings the other charts along.
            if (!e.Handled) return;

            var main = sender as ChartPlotter;
            if (main == null) return;

            var mousePosition = e.GetPosition(main);
            // The mouse point in the sending chart's data coordinates; its viewport has already
            // been zoomed by this point.
            var center = mousePosition.ScreenToViewport(main.Viewport.Transform);

            // Gives the scale for the visible size: 1.2 for each notch, raised to the number of
            // notches. One notch forward (Delta 120) gives 1 / 1.2 ≈ 0.83, so the view shrinks and
            // zooms in. One notch back (Delta -120) gives 1.2, so it zooms out. Two notches give
            // 1.44 or its inverse, and part of a notch zooms less in the same direction.
            var zoomMultiplier = Math.Pow(1.2, Math.Abs(-e.Delta / 120.0));
            if (-e.Delta < 0)
                zoomMultiplier = 1.0 / zoomMultiplier;

            // An axis follows only when the centre is at or past the visible minimum; a zero zoom
            // leaves that axis of the other charts unchanged.
            var xZoom = center.X >= main.Viewport.Visible.XMin ? zoomMultiplier : 0;

            var yZoom = center.Y >= main.Viewport.Visible.YMin ? zoomMultiplier : 0;

            foreach (var chart in _charts)
            {
                if (chart.Equals(main)) continue;
                // Each chart maps the same screen point through its own transform, so charts with
                // different ranges zoom around the matching point.
                var chartCenter = mousePosition.ScreenToViewport(chart.Viewport.Transform);

                // The centre keeps its relative place: with XMin 0, Width 100, centre 40 and zoom
                // about 0.833, XMin becomes 40 − 40 × 0.833 ≈ 6.67 and Width 83.3, and 40 stays
                // 40% across.
                chart.Viewport.Visible = new DataRect
                {
                    XMin = xZoom != 0 ? chartCenter.X - (chartCenter.X - chart.Viewport.Visible.XMin) * xZoom : chart.Viewport.Visible.XMin,
                    YMin = yZoom != 0 ? chartCenter.Y - (chartCenter.Y - chart.Viewport.Visible.YMin) * yZoom : chart.Viewport.Visible.YMin,
                    Width = xZoom != 0 ? chart.Viewport.Visible.Width * xZoom : chart.Viewport.Visible.Width,
                    Height = yZoom != 0 ? chart.Viewport.Visible.Height * yZoom : chart.Viewport.Visible.Height,
                };
            }
        }

        /// <summary>
        /// Converts the pan into a fraction of the sending chart's visible size and applies that
        /// fraction to each other chart's own size.
        /// </summary>
        private void OnPan(object sender, PanningEventArgs e)
        {
            var mouseNavigation = sender as MouseNavigation;
            if (mouseNavigation == null) return;

            var main = mouseNavigation.Plotter as ChartPlotter;
            if (main == null) return;

            // The sending chart's size is read once here, before vis is reused for each other
            // chart.
            var vis = main.Viewport.Visible;

            double width = vis.Width, height = vis.Height;
            var panX = e.Pan.X;
            var panY = e.Pan.Y;

            foreach (var chart in _charts)
            {
                if (chart.Equals(main)) continue;

                vis = chart.Viewport.Visible;

                // With a sending width of 200 and a pan of 20 (10%), a chart 50 wide moves its
                // XMin by 5.
                var xMin = vis.XMin + vis.Width * (panX / width);
                var yMin = vis.YMin + vis.Height * (panY / height);

                // Width and height are kept, so panning never changes the zoom of the other
                // charts.
                chart.Viewport.Visible = new DataRect(xMin, yMin, vis.Width, vis.Height);
            }
        }

        private void OnControllerChanged(object sender, System.EventArgs args)
        {
            // Setting the DataContext lets bindings in the markup follow the new controller; the
            // table is not rebound here and waits for refresh.
            DataContext = ControllerManager.Controller;

            // The three chart areas are independent, so the order of these calls does not matter.
            bindTileChartsSources();
            bindInOneChartsSources();
            bindCustomChartsSources();
        }
    }
}
