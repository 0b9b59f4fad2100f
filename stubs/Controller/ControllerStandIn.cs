// Stand-in for the motor controller on the serial port (a device): an IConnection that answers
// the command framing (Lib/CommandFraming.cs) over the controller's memory map, as the controller
// would. Used by the tests in place of a SerialConnection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Scorpion.Lib;

namespace Scorpion.StandIns
{
    public class ControllerStandIn : IConnection
    {
        const uint ControlAddress = 0x000000, StateAddress = 0x000002, ConfigurationAddress = 0x020000, LogAddress = 0x020400, FirmwareAddress = 0x040000;

        /// <summary>State reads the controller stays in calibration mode before it leaves it.</summary>
        public const int CalibrationReads = 3;

        private readonly Queue<byte> _reply = new Queue<byte>();
        private int _calibrationReadsLeft;

        public ControllerStandIn(byte[] factoryConfiguration)
        {
            FactoryConfiguration = factoryConfiguration;
            ConfigurationBytes = (byte[])factoryConfiguration.Clone();
        }

        public byte[] FactoryConfiguration { get; private set; }
        /// <summary>The 598-byte configuration the controller keeps.</summary>
        public byte[] ConfigurationBytes { get; private set; }
        /// <summary>The 16 bytes of the state; the controller keeps the mode and the log size in it.</summary>
        public byte[] StateBytes { get; } = new byte[16];
        public WorkingMode Mode { get; set; } = WorkingMode.Ok;
        /// <summary>The log, 16 bytes an entry.</summary>
        public List<byte[]> LogEntries { get; } = new List<byte[]>();
        /// <summary>The firmware window, as far as it was written.</summary>
        public List<byte> Firmware { get; } = new List<byte>();
        public int Restarts { get; private set; }

        public event EventHandler Opened;
        public event EventHandler Closed;
        public bool IsOpen { get; private set; }
        public ISettings Settings => null;

        public Task OpenAsync()
        {
            IsOpen = true;
            Opened?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(0);
        }

        public Task CloseAsync()
        {
            IsOpen = false;
            Closed?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(0);
        }

        public void Dispose()
        {
            IsOpen = false;
        }

        public Task SendAsync(byte[] data)
        {
            if (!IsOpen)
                throw new InvalidOperationException("The port is closed.");

            uint word = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
            bool write = (word & 0xFF000000) == (uint)CommandType.WR;
            uint address = word & 0x00FFFFFF;
            byte increment = data[4];
            int size = data[5] << 8 | data[6];
            byte[] payload = data.Skip(7).ToArray();

            byte[] answer = write ? Write(address, increment, payload) : Read(address, size);
            lock (_reply)
            {
                if (answer == null)
                {
                    _reply.Enqueue(1);
                }
                else
                {
                    _reply.Enqueue(0);
                    foreach (var b in answer)
                        _reply.Enqueue(b);
                }
            }
            return Task.FromResult(0);
        }

        public Task<byte[]> ReciveAsync(byte size)
        {
            var result = new List<byte>();
            lock (_reply)
                while (result.Count < size && _reply.Count > 0)
                    result.Add(_reply.Dequeue());
            return Task.FromResult(result.ToArray());
        }

        /// <summary>The data read, or null when the controller refuses.</summary>
        private byte[] Read(uint address, int size)
        {
            if (address == StateAddress && size == 16)
            {
                if (Mode == WorkingMode.Calibration && --_calibrationReadsLeft < 0)
                    Mode = WorkingMode.Ok;
                StateBytes[0] = (byte)((StateBytes[0] & 0xF8) | (byte)Mode);
                BitConverter.GetBytes((ushort)LogEntries.Count).CopyTo(StateBytes, 2);
                return (byte[])StateBytes.Clone();
            }
            if (address == ConfigurationAddress && size == ConfigurationBytes.Length)
                return (byte[])ConfigurationBytes.Clone();
            if (address >= LogAddress && (address - LogAddress) % 16 == 0 && size % 16 == 0 && (address - LogAddress) / 16 + size / 16 <= LogEntries.Count)
                return LogEntries.Skip((int)(address - LogAddress) / 16).Take(size / 16).SelectMany(e => e).ToArray();
            return null;
        }

        private byte[] Write(uint address, byte increment, byte[] payload)
        {
            if (address == ConfigurationAddress && payload.Length == ConfigurationBytes.Length)
            {
                ConfigurationBytes = payload;
                return new byte[0];
            }
            if (address >= FirmwareAddress && Mode == WorkingMode.FirmwareUpdate)
            {
                int at = (int)(address - FirmwareAddress) * increment;
                while (Firmware.Count < at + payload.Length)
                    Firmware.Add(0);
                for (int i = 0; i < payload.Length; i++)
                    Firmware[at + i] = payload[i];
                return new byte[0];
            }
            if (address != ControlAddress || payload.Length != 1)
                return null;

            switch (payload[0])
            {
                case 0x02:
                    Mode = WorkingMode.Calibration;
                    _calibrationReadsLeft = CalibrationReads;
                    break;
                case 0x03:
                    ConfigurationBytes = (byte[])FactoryConfiguration.Clone();
                    break;
                case 0x04:
                    LogEntries.Clear();
                    break;
                case 0x06:
                    Mode = WorkingMode.FirmwareUpdate;
                    break;
                case 0x07:
                    Mode = WorkingMode.Ok;
                    break;
                case 0x08:
                    Mode = WorkingMode.Ok;
                    Restarts++;
                    break;
                default:
                    return null;
            }
            return new byte[0];
        }
    }
}
