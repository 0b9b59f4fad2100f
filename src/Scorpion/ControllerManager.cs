/*
 * Manages the one active Controller for the UI and the ConfigurationDescriptor shared with it,
 * which is loaded from the presets file on first use and bound to whichever controller is current.
 * Setting Controller moves the StateRefreshed forwarding and the descriptor binding to the new
 * instance, then raises ControllerChanged. Most operations wrap one async controller call in a
 * modal ExecutionDialog owned by the caller's window, with resource strings for the running, done
 * and failed texts, and return once the dialog closes. SaveAsCsv and LoadFromCsv write and read
 * the same eleven-column log layout. Every method that uses Controller except ClearSoftLog
 * dereferences it without a null check, so it must be set first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Scorpion.Dialogs;
using Scorpion.Lib;

namespace Scorpion
{
    public static class ControllerManager
    {
        public static IControllerListiner Listiner { get; set; }

        /// <summary>
        /// Runs once, before the first use of any member. Loading the metadata XML here means a
        /// missing or bad presets file surfaces as a TypeInitializationException on first access to
        /// the class, not at a later call.
        /// </summary>
        static ControllerManager()
        {
            Listiner = null;
            _controller = null;
            ConfigurationDescriptor = new ConfigurationDescriptor();
            ConfigurationDescriptor.LoadMetaDataXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Settings.Default.PresetsFile));
        }

        /// <summary>
        /// Written only by the Controller setter and the static constructor, so event wiring and
        /// descriptor binding always match the instance stored here.
        /// </summary>
        private static Controller _controller;

        public static event EventHandler ControllerChanged;

        /// <summary>
        /// The controller is passed as the sender, so handlers read the new instance, possibly
        /// null, from sender. The null check avoids a NullReferenceException when nothing is
        /// subscribed.
        /// </summary>
        static void OnControllerChanged()
        {
            if (ControllerChanged != null)
            {
                ControllerChanged(_controller, EventArgs.Empty);
            }
        }

        public static event EventHandler StateRefreshed;

        /// <summary>
        /// Relays the current controller's event with its original sender and args. Subscribers
        /// stay attached to the manager and keep getting refreshes after the controller is
        /// replaced.
        /// </summary>
        private static void OnStateRefreshed(object sender, EventArgs args)
        {
            if (StateRefreshed != null)
            {
                StateRefreshed(sender, args);
            }
        }

        public static Controller Controller
        {
            get
            {
                return _controller;
            }
            // Order matters: the old controller is unsubscribed and the descriptor unbound before
            // the field changes, so a replaced controller can no longer raise refreshes through
            // the manager. Assigning the same instance again unbinds and rebinds it and still
            // raises ControllerChanged. Assigning null leaves the descriptor unbound.
            set
            {
                if (_controller != null)
                {
                    _controller.StateRefreshed -= OnStateRefreshed;

                    ConfigurationDescriptor.Unbind();
                }


                _controller = value;

                if (_controller != null)
                {
                    _controller.StateRefreshed += OnStateRefreshed;

                    ConfigurationDescriptor.Bind(_controller);
                }

                OnControllerChanged();
            }
        }

        // Метаданные отвечающие за взаимодейтсвия параметров окна настроек со значениями контроллера
        public static ConfigurationDescriptor ConfigurationDescriptor
        {
            get; private set;
        }

        /// <summary>
        /// A null or empty path, or null items, throws before any dialog opens. The items are
        /// enumerated only when the dialog runs its action.
        /// </summary>
        public static void SaveAsCsv(string filePath, IEnumerable<LogItem> items, Window owner)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");
            if (items == null)
                throw new ArgumentNullException("items");


            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                // FileMode.Create truncates an existing file, so an earlier log at that path is
                // replaced, not appended to.
                using (FileStream fs = File.Open(filePath, FileMode.Create))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    await sw.WriteLineAsync("Time,ResetCauses,Errors,Mode,Throttle,Voltage,Current,Temperature,MotorTemperature,Rpm,Note");

                    // The array gives the fixed count used for progress, and later changes to the
                    // source collection do not affect this save.
                    LogItem[] loggedRecords = items.ToArray();
                    for (int i = 0; i < loggedRecords.Length; ++i)
                    {
                        LogItem record = loggedRecords[i];
                        // Column order and formats must match the parser in LoadFromCsv. Invariant
                        // culture keeps the decimal separator a dot, so numbers never add extra
                        // commas; flags are written as plain byte numbers. The note is quoted, its
                        // quotes doubled, so commas and line breaks in it stay in its column.
                        await sw.WriteLineAsync(String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
                            record.Time.TotalMilliseconds.ToString(CultureInfo.InvariantCulture),
                            (byte)record.ResetCauses,
                            (byte)record.Errors,
                            (byte)record.Mode,
                            record.Throttle.ToString(CultureInfo.InvariantCulture),
                            record.VoltageInput.ToString(CultureInfo.InvariantCulture),
                            record.Current.ToString(CultureInfo.InvariantCulture),
                            record.Temperature.ToString(CultureInfo.InvariantCulture),
                            record.MotorTemperature.ToString(CultureInfo.InvariantCulture),
                            record.Rpm,
                            "\"" + (record.Note ?? String.Empty).Replace("\"", "\"\"") + "\""));

                        // The range is 0 to Length - 1 with i as the position. For 5 records the
                        // reports go 0, 1, 2, 3, 4 against a maximum of 4.
                        if (progress != null)
                            progress.Report(new ProgressEventArgs(0, loggedRecords.Length - 1, i, String.Empty, null));

                        // Cancellation is checked after each row is written. Disposing the writer
                        // flushes what was written, so a cancelled save leaves a valid file with
                        // the header and the rows written so far.
                        if (cancellationToken.IsCancellationRequested)
                            break;
                    }
                }
            }, Properties.Resources.SavingLog, Properties.Resources.LogSaved, Properties.Resources.SavingLogFailure);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Rows are appended to items; the collection is not cleared first, so loading into a
        /// non-empty collection adds to it.
        /// </summary>
        public static void LoadFromCsv(string filePath, ObservableCollectionEx<LogItem> items, Window owner)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");
            if (items == null)
                throw new ArgumentNullException("items");


            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                // Notifications stay suspended while rows are added, so bound views refresh once
                // at the end instead of per row, and also when the load fails.
                items.SuspendCollectionChanged();
                try
                {
                    // The first line is discarded as the header whatever it contains.
                    using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
                    {
                        sr.ReadLine();// skip header
                        while (!sr.EndOfStream)
                        {
                            string line = await sr.ReadLineAsync();

                            // The count of 11 caps the split, so commas after the tenth field stay
                            // in the note. For 1,0,0,0,0.5,12,3,25,30,1000,"a,b" the last part is
                            // "a,b" with its quotes.
                            string[] values = line.Split(new[] { ',' }, 11);
                            // Lines with fewer than 10 fields are skipped silently. The Note column is
                            // optional and takes the rest of the line; a quoted note goes on over the
                            // next lines up to its closing quote, and its doubled quotes stand for one.
                            if (values.Length >= 10)
                            {
                                // Exactly 10 fields means an older or note-less row, read with an
                                // empty note.
                                string note = values.Length == 10 ? String.Empty : values[10];
                                // An odd number of quotes means the quoted note is still open.
                                // Note "first has one quote, so the next line second" is added
                                // after a line break, giving two quotes and ending the loop. At
                                // end of stream the loop stops even if the quote is still open.
                                while (note.StartsWith("\"") && note.Count(c => c == '"') % 2 != 0 && !sr.EndOfStream)
                                    note += Environment.NewLine + await sr.ReadLineAsync();
                                // Drops the outer quotes and turns each doubled quote into one, so
                                // "say ""hi""" becomes say "hi".
                                if (note.StartsWith("\""))
                                    note = note.Substring(1, note.Length - 2).Replace("\"\"", "\"");

                                // A field that fails to parse throws out of the action; rows added
                                // before it stay in items. The three flag columns are parsed with
                                // Int32.Parse without a culture argument, unlike the other numeric
                                // columns.
                                items.Add(new LogItem
                                {
                                    Time = TimeSpan.FromMilliseconds(double.Parse(values[0], CultureInfo.InvariantCulture)),
                                    ResetCauses = (ResetCause)((byte)Int32.Parse(values[1])),
                                    Errors = (ControllerError)((byte)Int32.Parse(values[2])),
                                    Mode = (WorkingMode)((byte)Int32.Parse(values[3])),
                                    Throttle = float.Parse(values[4], CultureInfo.InvariantCulture),
                                    VoltageInput = float.Parse(values[5], CultureInfo.InvariantCulture),
                                    Current = float.Parse(values[6], CultureInfo.InvariantCulture),
                                    Temperature = float.Parse(values[7], CultureInfo.InvariantCulture),
                                    MotorTemperature = float.Parse(values[8], CultureInfo.InvariantCulture),
                                    Rpm = UInt64.Parse(values[9], CultureInfo.InvariantCulture),
                                    Note = note
                                });

                                // Checked only after a row is added, so a cancelled load keeps
                                // every row read so far.
                                if (cancellationToken.IsCancellationRequested)
                                    break;
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on success, failure and cancellation alike, so the collection never
                    // stays with notifications suspended.
                    items.ResumeCollectionChanged();
                }
            }, Properties.Resources.LoadingLog, Properties.Resources.LogLoaded, Properties.Resources.LoadingLogFailure);
            dialog.ShowDialog();
        }

        public static void Close(Window owner)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                // Only the controller is closed; the Controller property keeps the instance until
                // a caller assigns another.
                await ControllerManager.Controller.CloseAsync();
            }, Properties.Resources.Disconnection, Properties.Resources.Disconnected, Properties.Resources.DisconnectionFailure);
            dialog.ShowDialog();
        }

        public static void CalibrationThrottleStick(Window owner)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                await ControllerManager.Controller.CalibrationThrottleStickAsync();
                // Sends the calibration command, then waits for the device to report Calibration
                // mode, polling at the controller's state interval.
                while (ControllerManager.Controller.State.Mode != WorkingMode.Calibration && !cancellationToken.IsCancellationRequested)
                    await Task.Delay(Controller.StatePollingInterval, cancellationToken);

                // Then wait until the device leaves Calibration mode. Mode is checked once per state
                // poll, and cancelling during a delay ends it with a TaskCanceledException.
                while (ControllerManager.Controller.State.Mode == WorkingMode.Calibration && !cancellationToken.IsCancellationRequested)
                    await Task.Delay(Controller.StatePollingInterval, cancellationToken);
            }, Properties.Resources.Calibration3Dot, Properties.Resources.CalibrationComplete, Properties.Resources.CalibrationFailure);
            dialog.ShowDialog();
        }

        public static void LoadConfiguration(Window owner)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                await ControllerManager.Controller.LoadConfigurationAsync();
            }, Properties.Resources.LoadingConfiguration, Properties.Resources.ConfigurationLoaded, Properties.Resources.ConfigurationLoadingFailure);
            dialog.ShowDialog();

            // Runs after the dialog closes whatever the outcome of its action, which this method
            // does not inspect. Errors from saving the descriptor values are logged with the
            // current controller and not rethrown.
            try
            {
                ControllerManager.ConfigurationDescriptor.SaveValuesXml("", "");
            }
            catch (Exception ex)
            {
                TraceHelper.LogError(Controller, ex.Message, ex);
            }
        }

        public static void SaveConfiguration(Window owner)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                await ControllerManager.Controller.SaveConfigurationAsync();
            }, Properties.Resources.SavingConfiguration, Properties.Resources.ConfigurationSaved, Properties.Resources.ConfigurationSavingFailure);
            dialog.ShowDialog();

            try
            {
                ControllerManager.ConfigurationDescriptor.SaveValuesXml("", "");
            }
            catch (Exception ex)
            {
                TraceHelper.LogError(Controller, ex.Message, ex);
            }
        }

        public static void ResetConfiguration(Window owner)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                await ControllerManager.Controller.ResetConfigurationAsync();
                // The configuration is read back after the reset so the values bound to the
                // descriptor match what the device now holds.
                await ControllerManager.Controller.LoadConfigurationAsync();
            }, Properties.Resources.ResetConfigurationToDefault, Properties.Resources.ConfigurationResetTheDefault, Properties.Resources.ConfigurationResetToDefaultFailure);
            dialog.ShowDialog();

            try
            {
                ControllerManager.ConfigurationDescriptor.SaveValuesXml("", "");
            }
            catch (Exception ex)
            {
                TraceHelper.LogError(Controller, ex.Message, ex);
            }
        }

        public static void LoadConfigurationFromXml(string filePath, Window owner)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");


            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                // Task.Run moves the file work off the UI thread so the dialog stays responsive.
                // The token stops the task only if cancellation comes before it starts; a load
                // already running goes on to the end.
                await Task.Run(() =>
                {
                    ControllerManager.ConfigurationDescriptor.LoadValuesXml(filePath);
                }, cancellationToken);
            }, Properties.Resources.LoadingConfiguration, Properties.Resources.ConfigurationLoaded, Properties.Resources.LoadingConfigurationFailure);
            dialog.ShowDialog();
        }

        public static void SaveConfigurationToXml(string filePath, Window owner)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");


            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                // Same pattern as LoadConfigurationFromXml: thread-pool work, with the token
                // honoured only before the save starts.
                await Task.Run(() =>
                {
                    ControllerManager.ConfigurationDescriptor.SaveValuesXml(filePath, "");
                }, cancellationToken);
            }, Properties.Resources.SavingConfiguration, Properties.Resources.ConfigurationSaved, Properties.Resources.SavingConfigurationFailure);
            dialog.ShowDialog();
        }

        // Загружает информацию с контроллера
        public static void LoadLog(Window owner)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                // Progress and cancellation go straight to the controller, which decides how often
                // to report and when to stop.
                await ControllerManager.Controller.LoadLogAsync(progress, cancellationToken);
            }, Properties.Resources.LoadingLog, Properties.Resources.LogLoaded, Properties.Resources.LogLoadingFailure);
            dialog.ShowDialog();
        }

        public static void ClearLog(Window owner, bool hwOnly = false)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                // hwOnly is passed through unchanged; it defaults to false when the caller omits
                // it.
                await ControllerManager.Controller.ClearLogAsync(hwOnly);
            }, Properties.Resources.ClearingLog, Properties.Resources.LogCleared, Properties.Resources.LogClearingFailure);
            dialog.ShowDialog();
        }

        public static void ClearSoftLog()
        {
            // Unlike the dialog-based operations, this runs synchronously and does nothing when no
            // controller is set.
            if (Controller == null)
                return;
            Controller.ClearSoftLog();
        }

        public static IEnumerable<Object> CheckFirmware(Window owner)
        {
            // Filled by CheckFirmwareAsync while the dialog runs and returned after it closes; it
            // comes back empty if the action adds nothing.
            List<Object> updates = new List<Object>();

            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                await ControllerManager.Controller.CheckFirmwareAsync(updates, progress);
            }, Properties.Resources.CheckingFirmwareUpdate, Properties.Resources.CheckingFirmwareUpdateDone, Properties.Resources.CheckingFirmwareUpdateError);
            dialog.ShowDialog();

            return updates;
        }

        public static void InstallFirmware(Window owner, string version)
        {
            var dialog = new ExecutionDialog { Owner = owner };
            dialog.SetAction(async (progress, cancellationToken) =>
            {
                await ControllerManager.Controller.InstallFirmwareAsync(version, progress);
            }, Properties.Resources.InstallFirmwareUpdate, Properties.Resources.InstallFirmwareUpdateDone, Properties.Resources.InstallFirmwareUpdateError);
            dialog.ShowDialog();
            

            // Reads the configuration back once installation ends, in a second dialog shown after
            // the first has closed.
            LoadConfiguration(owner);
        }

        public static void PurchaseFirmare(Window owner, string version)
        {
            // Called directly with no dialog, so any exception reaches the caller.
            ControllerManager.Controller.PurchaseFirmware(version);            
        }

    }
}
