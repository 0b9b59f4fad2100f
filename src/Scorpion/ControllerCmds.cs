using System.Collections.Generic;
using System.Linq;
namespace Scorpion
{
    /// <summary>
    /// This command is used when a firmware is going to upload in Sentry4 device.
    /// This command needs the data that want to store as parameter:
    /// <code>var pck = new UploadFirmware { Data = ReadFile("file.scorpion") };</code>
    /// </summary>
    public class UploadFirmware : ControllerCmd
    {
        /// <summary>
        /// This property must hold the data which is going to store a controller
        /// </summary>
        public byte[] Data { get; set; }
        ///<inheritdoc/>
        public override uint Address { get { return (0xD5000000 + 0x040000 + Offset); } }
        ///<inheritdoc/>
        public override byte Increment { get { return 2; } }
        /// <summary>
        /// This property shows the data's offset which store in Sentry4
        /// </summary>
        public ushort Offset { get; set; }
        ///<inheritdoc/>
        public override short Size { get { return (short)Data.Length; } }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // The payload is Data itself, not a copy, so Data must be set before Size or the
            // request is read. The address is 0xD5040000 plus Offset, so Offset 0x0100 targets
            // 0xD5040100. Size casts Data.Length to short, so chunks must stay below 32768 bytes.
            return Data;
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
    /// <summary>
    /// This command is used when an operation mode of controller is going to change to firmware.
    /// After this command a controller restarted.
    /// </summary>
    public class SetFirmwareMode : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return (0xD5000000); } }
        ///<inheritdoc/>
        public override short Size { get { return (1); } }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // Mode switches, restart, reset and log clearing all write one byte to 0xD5000000 and
            // differ only in this value, so each value must stay unique among those commands.
            return new byte[] { 0x06 };
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
    /// <summary>
    /// This command is used when an operation mode of controller is going to change to main mode.
    /// After this command a controller restarted.
    /// </summary>
    public class UseCfg : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return (0xD5000000); } }
        ///<inheritdoc/>
        public override short Size { get { return (1); } }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // One byte, matching Size 1, written to the same control address as the other mode and
            // reset commands.
            return new byte[] { 0x07 };
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
    /// <summary>
    /// This command is used when Sentry4 configuration is going to change.
    /// This configuration has to implement <see cref="Configuration"/>.
    /// <code>SetCfg { Data = GetConfig() };</code>
    /// </summary>
    public class SetCfg : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return (0xD5020000); } }
        ///<inheritdoc/>
        public override short Size { get { return (short)Configuration.SizeOf; } }
        /// <summary>
        /// This property must hold the configuration which is going to store in Sentry4
        /// </summary>
        public Configuration Data { get; set; }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // Size is fixed at 598, the same length GetCfg reads, so the binary form must keep
            // that length for a set and a later get to match.
            return Data.ToBinary();
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
    /// <summary>
    /// This command is used when Sentry4's operation mode is going to change to measurement mode.
    /// </summary>
    public class SetCalibMode : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return (0xD5000000); } }
        ///<inheritdoc/>
        public override short Size { get { return 1; } }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // Control byte for measurement mode; it shares address 0xD5000000 with the other
            // single-byte commands.
            return new byte[] { 0x02 };
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
    /// <summary>
    /// This command is used when a controller's software want to restart.
    /// </summary>
    public class RstDev : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return (0xD5000000); } }
        ///<inheritdoc/>
        public override short Size { get { return (1); } }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // Control byte for restart, written to 0xD5000000 like the other single-byte commands.
            return new byte[] { 0x08 };
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
    /// <summary>
    /// This command us used when a controller's configuration want to restore to factory setting.
    /// </summary>
    public class RstCfg : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return 0xD5000000; } }
        ///<inheritdoc/>
        public override short Size { get { return 1; } }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // Control byte for restoring the factory configuration, written to 0xD5000000.
            return new byte[] { 0x03 };
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
    /// <summary>
    /// This command is used when restore state firmware.
    /// The result of this is can access via <see cref="GetState.Result"/> property.
    /// </summary>
    public class GetState : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return 0x55000002; } }
        ///<inheritdoc/>
        public override short Size { get { return (short)State.SizeOf; } }
        /// <summary>
        /// This property hold the state of the controller
        /// </summary>
        public State Result { get; set; }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // A read sends no payload; the 0x55 top byte marks it as a read of Size bytes.
            return null;
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
            // A new State is created on each response, so an earlier Result is never changed.
            Result = new State();
            // Decoding needs the controller's configuration, so Controller and its Configuration
            // must be set before the response arrives.
            Result.FromBinary(this.Controller.Configuration, data);
        }
    }
    /// <summary>
    /// This command is used when restore log in Sentry4.
    /// This command want to start and count as a parameter.
    /// After result these are stored as array in <see cref="GetLog.Result"/> property.
    /// <code>
    ///  var pck = new GetLog { Start= 0, Count = 10 };
    ///  Port.Execute(controller, pck);
    ///  System.Console.WriteLine(pck.Result.Count());
    ///  </code>
    /// </summary>
    public class GetLog:ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return (0x55020400 + (uint)Start * LogItem.SIZE); } }
        ///<inheritdoc/>
        public override short Size { get { return (short)(Count * LogItem.SIZE); } }
        /// <summary>
        /// This property must hold the start index to want to get from log list
        /// </summary>
        public ushort Start { get; set; }
        /// <summary>
        /// This property must hold the count to want to get from log list
        /// </summary>
        public ushort Count { get; set; }
        /// <summary>
        /// This property hold the result
        /// </summary>
        public IEnumerable<LogItem> Result { get; set; }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // No payload. Each entry is 16 bytes, so Start 2 reads from 0x55020400 + 32 =
            // 0x55020420, and Count 10 asks for 160 bytes. Size casts Count*16 to short, so Count
            // must stay at or below 2047.
            return null;
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
            // Empty data leaves Result as an empty list, not null.
            var items = new List<LogItem>();

            //iterate
            var count = (data.Length / LogItem.SIZE);
            // Integer division drops any trailing bytes that do not make a full 16-byte entry, so
            // 40 bytes yield two items.
            for (var i = 0; i < count; i++)
            {
                //create a log item
                var item = new LogItem();
                // Entry i is bytes i*16 up to i*16+15, and each is decoded with the controller's
                // configuration, so Controller must be set.
                item.FromBinary(this.Controller.Configuration, data.Skip(i * LogItem.SIZE).Take(LogItem.SIZE).ToArray());

                items.Add(item);
            }

            //submit the result
            Result = items;
        }
    }
    /// <summary>
    /// This command is used when restore Sentry4 configuration
    /// The result of when is restore can access via <see cref="GetCfg.Result"/> .
    /// </summary>
    public class GetCfg : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return 0x55020000; } }
        ///<inheritdoc/>
        public override short Size { get { return (short)Configuration.SizeOf; } }
        /// <summary>
        /// This property hold the Sentry4 configuration
        /// </summary>
        public Configuration Result { get; set; }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // No payload; a read of the 598-byte configuration block at 0x55020000.
            return null;
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
            // Result is replaced by a new object built from the raw bytes, and this needs no
            // Controller.
            Result = Configuration.FromBinary(data);
        }
    }
    /// <summary>
    /// This command is used when clear Sentry4 logs.
    /// </summary>
    public class ClrLog : ControllerCmd
    {
        ///<inheritdoc/>
        public override uint Address { get { return 0xD5000000; } }
        ///<inheritdoc/>
        public override short Size { get { return 1; } }
        ///<inheritdoc/>
        public override byte[] GetRequest()
        {
            // Control byte for clearing the logs, written to 0xD5000000 like the other single-byte
            // commands.
            return new byte[] { 0x04 };
        }
        ///<inheritdoc/>
        public override void SetResponse(byte[] data)
        {
        }
    }
}
