/*
 * Exposes the settings of one SerialPort as bindable properties. Every property except
 * DiscardInOutBuffersBeforeSending reads and writes straight through to the wrapped port, so the
 * port object holds the state and nothing is cached here. Each setter raises PropertyChanged with
 * its own name after the port accepts the value. The constructor takes the port and immediately
 * calls Default, which overwrites whatever the port was configured with. CopyFrom later replaces
 * every value from another instance. Static helpers supply the choices a caller can offer: present
 * port names, installed encodings and a short list of baud rates.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Scorpion.Lib
{
    public class SerialPortSettings : ISettings, INotifyPropertyChanged
    {
        /// <summary>
        /// All port-backed properties read and write this instance, so they reflect its current
        /// configuration rather than a snapshot.
        /// </summary>
        private readonly SerialPort _port;
        /// <summary>
        /// The one setting kept in a field rather than on the port, so resetting or copying it
        /// never touches the port.
        /// </summary>
        private bool _discardInOutBuffersBeforeSending;

        #region Constructors

        internal SerialPortSettings(SerialPort port)
        {
            // Default runs only after _port is assigned because its setters write through to the
            // port; the port's earlier settings are replaced and one PropertyChanged event is
            // raised per property.
            if (port == null) throw new ArgumentNullException("port");
            _port = port;
            Default();
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event field is null, so the check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Port settings

        public int ReadTimeout
        {
            get { return _port.ReadTimeout; }
            set
            {
                // SerialPort accepts a non-negative millisecond value or
                // SerialPort.InfiniteTimeout and throws ArgumentOutOfRangeException otherwise; on
                // that throw the event below is not raised.
                _port.ReadTimeout = value;
                OnPropertyChanged();
            }
        }

        public int WriteTimeout
        {
            get { return _port.WriteTimeout; }
            set
            {
                _port.WriteTimeout = value;
                OnPropertyChanged();
            }
        }

        public int ReadBufferSize
        {
            get { return _port.ReadBufferSize; }
            set
            {
                // SerialPort throws InvalidOperationException when a buffer size is changed while
                // the port is open, so this setter and WriteBufferSize's fail the same way.
                _port.ReadBufferSize = value;
                OnPropertyChanged();
            }
        }

        public int WriteBufferSize
        {
            get { return _port.WriteBufferSize; }
            set
            {
                _port.WriteBufferSize = value;
                OnPropertyChanged();
            }
        }

        public int ReceivedBytesThreshold
        {
            get { return _port.ReceivedBytesThreshold; }
            set
            {
                _port.ReceivedBytesThreshold = value;
                OnPropertyChanged();
            }
        }

        public int BaudRate
        {
            get { return _port.BaudRate; }
            set
            {
                _port.BaudRate = value;
                OnPropertyChanged();
            }
        }

        public Parity Parity
        {
            get { return _port.Parity; }
            set
            {
                _port.Parity = value;
                OnPropertyChanged();
            }
        }

        public byte ParityReplace
        {
            get { return _port.ParityReplace; }
            set
            {
                _port.ParityReplace = value;
                OnPropertyChanged();
            }
        }

        public Handshake Handshake
        {
            get { return _port.Handshake; }
            set
            {
                _port.Handshake = value;
                OnPropertyChanged();
            }
        }

        public int DataBits
        {
            get { return _port.DataBits; }
            set
            {
                // SerialPort accepts 5 through 8 data bits and throws ArgumentOutOfRangeException
                // for other values.
                _port.DataBits = value;
                OnPropertyChanged();
            }
        }

        public StopBits StopBits
        {
            get { return _port.StopBits; }
            set
            {
                _port.StopBits = value;
                OnPropertyChanged();
            }
        }

        public Encoding Encoding
        {
            get { return _port.Encoding; }
            set
            {
                _port.Encoding = value;
                OnPropertyChanged();
            }
        }

        public string NewLine
        {
            get { return _port.NewLine; }
            set
            {
                _port.NewLine = value;
                OnPropertyChanged();
            }
        }

        public bool RtsEnable
        {
            get { return _port.RtsEnable; }
            set
            {
                _port.RtsEnable = value;
                OnPropertyChanged();
            }
        }

        public bool DtrEnable
        {
            get { return _port.DtrEnable; }
            set
            {
                _port.DtrEnable = value;
                OnPropertyChanged();
            }
        }

        public bool DiscardNull
        {
            get { return _port.DiscardNull; }
            set
            {
                _port.DiscardNull = value;
                OnPropertyChanged();
            }
        }

        public bool DiscardInOutBuffersBeforeSending
        {
            get { return _discardInOutBuffersBeforeSending; }
            set
            {
                _discardInOutBuffersBeforeSending = value;
                OnPropertyChanged();
            }
        }

        public string PortName
        {
            get { return _port.PortName; }
            set
            {
                // SerialPort refuses a new name while the port is open, throwing
                // InvalidOperationException.
                _port.PortName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets every setting, including the port name, to fixed values and raises one
        /// PropertyChanged per property; for example, both timeouts become 1000 ms and the line
        /// format becomes 115200 baud, 8 data bits, no parity and one stop bit.
        /// </summary>
        public void Default()
        {
            ReadTimeout = 1000;
            WriteTimeout = 1000;
            // On an open port this step throws, leaving the two timeouts already changed and every
            // later setting untouched.
            ReadBufferSize = 4096;
            WriteBufferSize = 2048;
            ReceivedBytesThreshold = 1;
            BaudRate = 115200;
            Parity = Parity.None;
            ParityReplace = 63;
            Handshake = Handshake.None;
            DataBits = 8;
            StopBits = StopBits.One;
            Encoding = Encoding.ASCII;
            NewLine = "\n";
            RtsEnable = false;
            DtrEnable = false;
            DiscardNull = false;
            DiscardInOutBuffersBeforeSending = false;
            // This name is fixed and need not exist on the machine; PortNames lists the ones that
            // do.
            PortName = "COM4";
        }

        /// <summary>
        /// Accepts only another SerialPortSettings and throws ArgumentException otherwise. Values
        /// are copied in the same order as Default, so a setter that throws leaves the earlier ones
        /// copied and the rest unchanged.
        /// </summary>
        public void CopyFrom(ISettings source)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (!(source is SerialPortSettings)) throw new ArgumentException("source");
            var serSource = (SerialPortSettings) source;
            ReadTimeout = serSource.ReadTimeout;
            WriteTimeout = serSource.WriteTimeout;
            ReadBufferSize = serSource.ReadBufferSize;
            WriteBufferSize = serSource.WriteBufferSize;
            ReceivedBytesThreshold = serSource.ReceivedBytesThreshold;
            BaudRate = serSource.BaudRate;
            Parity = serSource.Parity;
            ParityReplace = serSource.ParityReplace;
            Handshake = serSource.Handshake;
            DataBits = serSource.DataBits;
            StopBits = serSource.StopBits;
            Encoding = serSource.Encoding;
            NewLine = serSource.NewLine;
            RtsEnable = serSource.RtsEnable;
            DtrEnable = serSource.DtrEnable;
            DiscardNull = serSource.DiscardNull;
            DiscardInOutBuffersBeforeSending = serSource.DiscardInOutBuffersBeforeSending;
            PortName = serSource.PortName;
        }

        #endregion

        #region Other

        public static string[] PortNames
        {
            // Queries the system on each read, so the list reflects the ports present at that
            // moment.
            get { return SerialPort.GetPortNames(); }
        }

        public static Encoding[] Encodings
        {
            // Builds a new array on each read from every encoding the runtime reports, creating
            // one Encoding object per entry.
            get { return Encoding.GetEncodings().Select(e => e.GetEncoding()).ToArray(); }
        }

        public static int[] DefaultBaudRates
        {
            // A new array is returned on each read, so a caller that changes it does not affect
            // later reads; BaudRate itself is not limited to these values.
            get { return new[] {9600, 57600, 115200, 230400, 460800}; }
        }

        #endregion
    }
}
