/*
 * Drives a Controller against Bench.Device through ControllerManager, the static point the
 * descriptor reads from. Bench opens the device with a state block of known throttle and rpm and
 * publishes the controller. Every test wraps its work in a Bench and relies on Dispose to close it
 * and clear ControllerManager.Controller, so only one Bench may be live at a time. Tests wait on
 * background polling with Bench.Until, then compare what the controller read or wrote with the
 * device's byte buffers, with files beside the test assembly, or with the template folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Scorpion.StandIns;
using Scorpion.Templates;
using Xunit;

namespace Scorpion.Tests
{
    /// <summary>
    /// A controller stand-in opened and handed to ControllerManager, as the connection dialog does.
    /// </summary>
    public sealed class Bench : IDisposable
    {
        /// <summary>
        /// Serves both as the device's stored block and as the expected values in asserts, for
        /// example thrtl_rvs_max_val_fr16 0.5 and motor_type 0xAA55. Each call returns a new
        /// instance, so callers may change it freely.
        /// </summary>
        public static Configuration Factory() => new Configuration
        {
            Description = "Bench controller", version = 2, SerialNumber = 1234, V3 = 3.3f, KV = 10, KI = 20,
            RP0 = 10, B0 = 3950, RP1 = 10, B1 = 3950, motor_type = 0xAA55, thrtl_rvs_max_val_fr16 = 0.5f, thrtl_fwd_curve_i16 = 100,
        };

        /// <summary>
        /// The device starts out holding Factory's block, which the controller reads when it opens.
        /// </summary>
        public readonly ControllerStandIn Device = new ControllerStandIn(Factory().ToBinary());
        public readonly Controller Controller;

        public Bench()
        {
            // Throttle half open (Q15), 1500 rpm.
            BitConverter.GetBytes((short)16384).CopyTo(Device.StateBytes, 4);
            // The rpm field is in tens, so 150 becomes the 1500 rpm asserted in
            // OpenReadsTheConfigurationThenPollsTheState.
            BitConverter.GetBytes((ushort)150).CopyTo(Device.StateBytes, 14);
            Controller = new Controller { Connection = Device };
            // Waited on synchronously because a constructor cannot await.
            // ControllerManager.Controller is set only once the controller is open, and Descriptor
            // reads it from there.
            Controller.OpenAsync().Wait();
            ControllerManager.Controller = Controller;
        }

        public ConfigurationDescriptor Descriptor => ControllerManager.ConfigurationDescriptor;

        /// <summary>
        /// Polls the condition every 50 ms, at most 100 times (about five seconds), then asserts
        /// it. A condition that is never met fails the test rather than hanging it.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        public void Dispose()
        {
            Controller.CloseAsync().Wait();
            // Clearing the static manager keeps one test's controller from being seen by the next.
            ControllerManager.Controller = null;
        }
    }

    public class ControllerTests
    {
        [Fact]
        public async Task OpenReadsTheConfigurationThenPollsTheState()
        {
            using (var bench = new Bench())
            {
                int refreshed = 0;
                ControllerManager.StateRefreshed += (sender, args) => refreshed++;

                Assert.True(bench.Controller.IsOpen);
                Assert.Equal("Bench controller", bench.Descriptor.Description.Value);
                Assert.Equal(1500UL, bench.Controller.State.Rpm);
                Assert.Equal(50f, bench.Controller.State.Throttle);
                // Two refreshes and two soft-log entries show that polling ran more than once
                // after the first read.
                await Bench.Until(() => refreshed >= 2 && bench.Controller.SoftLog.Count >= 2);
                Assert.Equal(1500UL, bench.Controller.SoftLog.Last().Rpm);

                await bench.Controller.CloseAsync();
                Assert.False(bench.Device.IsOpen);
                int count = bench.Controller.SoftLog.Count;
                // No new soft-log entry over three polling intervals shows that polling ends with
                // the connection.
                await Task.Delay(3 * Controller.StatePollingInterval);
                Assert.Equal(count, bench.Controller.SoftLog.Count);
            }
        }

        [Fact]
        public async Task SaveWritesADescriptorChangeAndResetBringsTheFactoryValuesBack()
        {
            using (var bench = new Bench())
            {
                bench.Descriptor.thrtl_rvs_max_val_fr16.Value = 0.25f;
                Assert.True(bench.Descriptor.Configuration.IsModified);

                await bench.Controller.SaveConfigurationAsync();

                Assert.Equal(0.25f, Configuration.FromBinary(bench.Device.ConfigurationBytes).thrtl_rvs_max_val_fr16, 3);
                // Saving clears the modified flag both on the whole configuration and on the
                // single descriptor value.
                Assert.False(bench.Descriptor.Configuration.IsModified);
                Assert.False(bench.Descriptor.thrtl_rvs_max_val_fr16.IsModified);

                await bench.Controller.ResetConfigurationAsync();
                // The test reloads after resetting, then expects the device's block to equal its
                // factory copy and the descriptor to read Factory's 0.5 again.
                await bench.Controller.LoadConfigurationAsync();

                Assert.Equal(0.5f, bench.Descriptor.thrtl_rvs_max_val_fr16.Value, 3);
                Assert.Equal(bench.Device.FactoryConfiguration, bench.Device.ConfigurationBytes);
            }
        }

        [Fact]
        public async Task CalibrationEntersAndLeavesCalibrationMode()
        {
            using (var bench = new Bench())
            {
                // Each Until allows about five seconds, so the device has that long to enter
                // calibration and that long again to leave it.
                await bench.Controller.CalibrationThrottleStickAsync();

                await Bench.Until(() => bench.Controller.State.Mode == WorkingMode.Calibration);
                await Bench.Until(() => bench.Controller.State.Mode == WorkingMode.Ok);
            }
        }

        [Fact]
        public void TemplatesRoundTripAndAreFound()
        {
            using (var bench = new Bench())
            {
                Template.Init();
                // A GUID in the name keeps the file from matching any other template in the shared
                // folder, so Single in the search finds exactly this one.
                string path = Path.Combine(Template.DIR, "bench-" + Guid.NewGuid().ToString("N") + ".xml");
                try
                {
                    bench.Descriptor.punch_start_rot_val_u8.Value = 7;
                    bench.Descriptor.thrtl_fwd_curve_i16.Value = 52;
                    bench.Descriptor.SaveValuesXml(path, "Bench setup");
                    // Values are changed after saving so the load has to restore 7 and 52.
                    bench.Descriptor.punch_start_rot_val_u8.Value = 9;
                    bench.Descriptor.thrtl_fwd_curve_i16.Value = 60;

                    bench.Descriptor.LoadValuesXml(path);

                    Assert.Equal(7, bench.Descriptor.punch_start_rot_val_u8.Value);
                    Assert.Equal(52, bench.Descriptor.thrtl_fwd_curve_i16.Value);
                    Template found = Template.SearchTemplates().Single(t => t.FilePath == path);
                    Assert.Equal("Bench setup", found.Description.Trim());
                }
                finally
                {
                    // Deleted in finally so a failed assert leaves no template behind for later
                    // searches.
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Builds a 16-byte entry with the reset cause in byte 0 and the rpm, in tens, at byte 14,
        /// the same place Bench puts the rpm in the state block.
        /// </summary>
        static byte[] LogEntry(ResetCause cause, ushort rpm10)
        {
            var entry = new byte[16];
            entry[0] = (byte)cause;
            BitConverter.GetBytes(rpm10).CopyTo(entry, 14);
            return entry;
        }

        [Fact]
        public async Task LogLoadsWithItsRunStartsAndClears()
        {
            using (var bench = new Bench())
            {
                bench.Device.LogEntries.AddRange(new[] { LogEntry(ResetCause.PowerOnReset, 1), LogEntry(ResetCause.None, 2), LogEntry(ResetCause.ExternalReset, 3) });
                // The controller learns the log size from polled state, so loading waits until the
                // state reports all three entries.
                await Bench.Until(() => bench.Controller.State.LogSize == 3);
                var progress = new List<Lib.ProgressEventArgs>();

                await bench.Controller.LoadLogAsync(new SyncProgress(progress), CancellationToken.None);

                Assert.Equal(new ulong[] { 10, 20, 30 }, bench.Controller.Log.Select(i => i.Rpm));
                // Entries of 1, 2 and 3 tens of rpm load as 10, 20 and 30. LogEx.Filters keeps
                // only the entries that carry a reset cause, here the first and the third.
                Assert.Equal(new ulong[] { 10, 30 }, bench.Controller.LogEx.Filters.Select(i => i.Rpm));
                // The last progress report carries the entry count.
                Assert.Equal(3m, progress.Last().Value);

                // Several series in one chart are each scaled to their largest value over the range
                // (over a copy of the log: Mono's dispatcher lacks what a chart's change handler calls).
                var log = new ReadOnlyObservableCollection<LogItem>(new ObservableCollection<LogItem>(bench.Controller.Log));
                var rpm = new D3Charts.LogChartData(log, D3Charts.ValueConverter.Time, D3Charts.ValueConverter.Rpm, System.Windows.Threading.Dispatcher.CurrentDispatcher) { YNormalize = true }.GetEnumerator(null);
                var point = new System.Windows.Point();
                var normalized = new List<double>();
                while (rpm.MoveNext())
                {
                    rpm.GetCurrent(ref point);
                    normalized.Add(Math.Round(point.Y));
                }
                // Rpm values of 10, 20 and 30 over a maximum of 30 give 33.3, 66.7 and 100, which
                // round to 33, 67 and 100.
                Assert.Equal(new double[] { 33, 67, 100 }, normalized);

                await bench.Controller.ClearLogAsync(false);

                // Clearing empties the device's entries as well as the loaded log.
                Assert.Empty(bench.Device.LogEntries);
                Assert.Empty(bench.Controller.Log);
            }
        }

        /// <summary>
        /// Records each report at once on the reporting thread, unlike Progress&lt;T&gt;, which
        /// posts through the captured synchronization context. The list is therefore complete when
        /// LoadLogAsync returns.
        /// </summary>
        class SyncProgress : IProgress<Lib.ProgressEventArgs>
        {
            private readonly List<Lib.ProgressEventArgs> _reports;
            public SyncProgress(List<Lib.ProgressEventArgs> reports) { _reports = reports; }
            public void Report(Lib.ProgressEventArgs value) { _reports.Add(value); }
        }

        [Fact]
        public async Task FirmwareIsListedAndOnlyAPurchasedOneInstalls()
        {
            using (var bench = new Bench())
            {
                // Points the update check at firmware.xml in the test output folder through a file
                // URI, so the check reads a local file.
                Properties.Settings.Default.FirmwareUpdateUrl = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FirmwareService", "firmware.xml")).AbsoluteUri;
                try
                {
                    var updates = new List<object>();
                    await bench.Controller.CheckFirmwareAsync(updates, null);

                    var list = updates.Cast<FirmwareUpdate>().ToList();
                    Assert.Equal(new[] { "Standard", "Competition" }, list.Select(u => u.Name));
                    Assert.True(list[0].Purchased);
                    Assert.False(list[1].Purchased);

                    // Competition is listed but not purchased, so installing it must throw and
                    // write nothing to the device.
                    await Assert.ThrowsAsync<InvalidOperationException>(() => bench.Controller.InstallFirmwareAsync("Competition", null));
                    Assert.Empty(bench.Device.Firmware);

                    await bench.Controller.InstallFirmwareAsync("Standard", null);

                    byte[] image = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FirmwareService", "standard.bin"));
                    // After a purchased image installs, the device holds exactly standard.bin and
                    // is back in WorkingMode.Ok.
                    Assert.Equal(image, bench.Device.Firmware);
                    Assert.Equal(WorkingMode.Ok, bench.Device.Mode);
                }
                finally
                {
                    // The setting is process-wide, so it is cleared for later tests.
                    Properties.Settings.Default.FirmwareUpdateUrl = "";
                }
            }
        }
    }
}
