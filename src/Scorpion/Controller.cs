using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Scorpion.Lib;
using Scorpion.Properties;

namespace Scorpion
{
    /// <summary>
    /// A firmware offered by the update service.
    /// </summary>
    public class FirmwareUpdate
    {
        public string Name { get; set; }
        public string Desc { get; set; }
        public string Ver { get; set; }
        /// <summary>
        /// "FREE", "PURCHASED", or what the service says of a firmware not bought yet.
        /// </summary>
        public string Info { get; set; }
        public bool Purchased { get; set; }
        /// <summary>
        /// The page where the firmware is bought.
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Where the firmware's image is fetched from; the service gives none for a firmware that
        /// is not purchased.
        /// </summary>
        public Uri Image { get; set; }
    }

    /// <summary>
    /// The motor controller, reached through its connection.
    /// </summary>
    public class Controller : IDevice
    {
        /// <summary>
        /// How often the state is read while the controller is open.
        /// </summary>
        public const int StatePollingInterval = 200;

        /// <summary>
        /// Log entries read with one command.
        /// </summary>
        const ushort LogChunk = 64;

        /// <summary>
        /// Firmware bytes written with one command.
        /// </summary>
        const int FirmwareChunk = 256;

        private readonly SemaphoreSlim _exchange = new SemaphoreSlim(1, 1);
        private readonly ObservableCollection<LogItem> _softLog = new ObservableCollection<LogItem>();
        private readonly Stopwatch _elapsed = new Stopwatch();
        private CancellationTokenSource _polling;
        private Task _pollingTask;
        private Configuration _configuration;
        private State _state = new State();

        public Controller()
        {
            // A new run of the controller starts where an entry carries a reset cause.
            LogEx = new ObservableCollectionEx<LogItem>(item => item.ResetCauses != ResetCause.None);
            Log = new ReadOnlyObservableCollection<LogItem>(LogEx);
            SoftLog = new ReadOnlyObservableCollection<LogItem>(_softLog);
        }

        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler StateRefreshed;
        public event EventHandler ConfigurationCanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IConnection Connection { get; set; }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// The configuration last read from the controller; null until the controller is opened.
        /// </summary>
        public Configuration Configuration
        {
            get { return _configuration; }
            private set
            {
                _configuration = value;
                OnPropertyChanged();
                ConfigurationCanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The state last read from the controller.
        /// </summary>
        public State State
        {
            get { return _state; }
            private set
            {
                _state = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The log read from the controller.
        /// </summary>
        public ReadOnlyObservableCollection<LogItem> Log { get; private set; }

        /// <summary>
        /// The log read from the controller, with the entries where a run starts as its filters.
        /// </summary>
        public ObservableCollectionEx<LogItem> LogEx { get; private set; }

        /// <summary>
        /// The states read while the controller is open, with the time since it was opened.
        /// </summary>
        public ReadOnlyObservableCollection<LogItem> SoftLog { get; private set; }

        /// <summary>
        /// Opens the connection, reads the configuration, then reads the state every
        /// <see cref="StatePollingInterval"/> ms until the controller is closed.
        /// </summary>
        public async Task OpenAsync()
        {
            if (IsOpen)
                return;

            await Connection.OpenAsync();
            await LoadConfigurationAsync();
            await RefreshStateAsync();

            IsOpen = true;
            OnPropertyChanged(nameof(IsOpen));
            _elapsed.Restart();
            _polling = new CancellationTokenSource();
            _pollingTask = PollStateAsync(_polling.Token);
            Opened?.Invoke(this, EventArgs.Empty);
        }

        public async Task CloseAsync()
        {
            if (!IsOpen)
                return;

            _polling.Cancel();
            await _pollingTask;
            await Connection.CloseAsync();

            IsOpen = false;
            OnPropertyChanged(nameof(IsOpen));
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private async Task PollStateAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(StatePollingInterval, token);
                    await RefreshStateAsync();
                    _softLog.Add(new LogItem(_elapsed.Elapsed, State));
                    StateRefreshed?.Invoke(this, EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    TraceHelper.LogError(this, ex.Message, ex);
                }
            }
        }

        private async Task RefreshStateAsync()
        {
            State = (await DoAsync(new GetState())).Result;
        }

        /// <summary>
        /// Runs one command; commands from the state polling and from the pages take turns.
        /// </summary>
        public async Task<T> DoAsync<T>(T cmd) where T : ICommand
        {
            if (cmd is ControllerCmd controllerCmd)
                controllerCmd.Controller = this;

            await _exchange.WaitAsync();
            try
            {
                return await Connection.DoAsync(cmd);
            }
            finally
            {
                _exchange.Release();
            }
        }

        public async Task LoadConfigurationAsync()
        {
            Configuration = (await DoAsync(new GetCfg())).Result;
        }

        public async Task SaveConfigurationAsync()
        {
            await DoAsync(new SetCfg { Data = Configuration });
            Configuration.IsModified = false;
        }

        public async Task ResetConfigurationAsync()
        {
            await DoAsync(new RstCfg());
        }

        /// <summary>
        /// Puts the controller into calibration mode; it leaves the mode by itself when the stick is
        /// calibrated, which State.Mode shows.
        /// </summary>
        public async Task CalibrationThrottleStickAsync()
        {
            await DoAsync(new SetCalibMode());
        }

        /// <summary>
        /// Reads the State.LogSize entries of the controller's log into LogEx.
        /// </summary>
        public async Task LoadLogAsync(IProgress<ProgressEventArgs> progress, CancellationToken cancellationToken)
        {
            ushort size = State.LogSize;
            LogEx.SuspendCollectionChanged();
            try
            {
                LogEx.Clear();
                for (ushort start = 0; start < size; start += LogChunk)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var cmd = await DoAsync(new GetLog { Start = start, Count = (ushort)Math.Min(LogChunk, size - start) });
                    foreach (var item in cmd.Result)
                        LogEx.Add(item);
                    progress?.Report(new ProgressEventArgs(0, size, LogEx.Count, Resources.LoadingLog));
                }
            }
            finally
            {
                LogEx.ResumeCollectionChanged();
            }
        }

        /// <summary>
        /// Clears the controller's log; unless hwOnly, the log read from it is cleared too.
        /// </summary>
        public async Task ClearLogAsync(bool hwOnly)
        {
            await DoAsync(new ClrLog());
            if (!hwOnly)
                LogEx.Clear();
        }

        public void ClearSoftLog()
        {
            _softLog.Clear();
        }

        /// <summary>
        /// Reads the list of the update service named by the FirmwareUpdateUrl setting.
        /// </summary>
        private static async Task<List<FirmwareUpdate>> GetFirmwareListAsync()
        {
            if (string.IsNullOrEmpty(Settings.Default.FirmwareUpdateUrl))
                throw new InvalidOperationException("No firmware update service is set.");

            var list = new Uri(Settings.Default.FirmwareUpdateUrl);
            string xml;
            using (var client = new WebClient())
                xml = await client.DownloadStringTaskAsync(list);

            return XDocument.Parse(xml).Root.Elements("Firmware").Select(f => new FirmwareUpdate
            {
                Name = (string)f.Attribute("Name"),
                Desc = (string)f.Attribute("Desc"),
                Ver = (string)f.Attribute("Ver"),
                Info = (string)f.Attribute("Info"),
                Purchased = (bool?)f.Attribute("Purchased") ?? false,
                Url = f.Attribute("Url") == null ? null : new Uri(list, (string)f.Attribute("Url")).AbsoluteUri,
                Image = f.Attribute("Image") == null ? null : new Uri(list, (string)f.Attribute("Image")),
            }).ToList();
        }

        public async Task CheckFirmwareAsync(List<object> updates, IProgress<ProgressEventArgs> progress)
        {
            progress?.Report(new ProgressEventArgs(Resources.CheckingFirmwareUpdate));
            updates.AddRange(await GetFirmwareListAsync());
        }

        /// <summary>
        /// Fetches the named firmware's image and writes it to the controller: firmware mode, the
        /// image in chunks from offset 0, then main mode.
        /// </summary>
        public async Task InstallFirmwareAsync(string name, IProgress<ProgressEventArgs> progress)
        {
            var firmware = (await GetFirmwareListAsync()).FirstOrDefault(f => f.Name == name);
            if (firmware == null)
                throw new ArgumentException("The update service has no firmware " + name + ".");
            if (firmware.Image == null)
                throw new InvalidOperationException("The firmware " + name + " is not purchased.");

            byte[] image;
            using (var client = new WebClient())
                image = await client.DownloadDataTaskAsync(firmware.Image);

            await DoAsync(new SetFirmwareMode());
            for (int done = 0; done < image.Length; done += FirmwareChunk)
            {
                var chunk = new UploadFirmware { Data = image.Skip(done).Take(FirmwareChunk).ToArray() };
                chunk.Offset = (ushort)(done / chunk.Increment);
                await DoAsync(chunk);
                progress?.Report(new ProgressEventArgs(0, image.Length, done + chunk.Data.Length, Resources.InstallFirmwareUpdate));
            }
            await DoAsync(new UseCfg());
        }

        /// <summary>
        /// Opens the page where the firmware is bought.
        /// </summary>
        public void PurchaseFirmware(string url)
        {
            Process.Start(url);
        }

        public void Dispose()
        {
            _polling?.Cancel();
            Connection?.Dispose();
        }
    }
}
