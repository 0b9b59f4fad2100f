/*
 * Turns fixed 16-byte controller records into objects that raise change notifications, and wraps a
 * float array as a curve that signals edits. State and LogItem both check the buffer, let
 * StateBase.FromBinary decode the shared fields first, and then read their own word at bytes 2–3.
 * State turns that word into a log size and derives the fill percentage and an over-80 flag.
 * LogItem turns it into a timestamp in 256 ms steps. Curve raises Changed after each element write
 * or source swap.
 */
using System;
using System.Linq;

// ReSharper disable InconsistentNaming

namespace Scorpion
{
    /// <summary>
    ///     State of the controller.
    /// </summary>
    /// <remarks>This is 1:1 to the structure at the controller.</remarks>
    public class State : StateBase
    {
        /// <summary>
        /// Exact record length; FromBinary throws on any other length.
        /// </summary>
        public const ushort SizeOf = 16;

        private ushort _logSize;
        private float _logFullness;
        private bool _isLogFilled;

        /// <summary>
        ///     Gets or sets the size of the log.
        /// </summary>
        public ushort LogSize
        {
            get { return _logSize; }
            internal set
            {
                _logSize = value;
                OnPropertyChanged(nameof(LogSize));

                // Worked example: with a LogMaxSize setting of 1000, a size of 456 gives 45.6; the
                // double division keeps the fraction before rounding to one decimal.
                LogFullness = (float)Math.Round((double)_logSize / Properties.Settings.Default.LogMaxSize * 100, 1);
                // Strictly greater than 80, so exactly 80.0 leaves the flag false; one LogSize
                // write raises three change notifications.
                IsLogFilled = LogFullness > 80;
            }
        }

        /// <summary>
        ///     Gets the fullness of the log in percent.
        /// </summary>
        public float LogFullness
        {
            get { return _logFullness; }
            private set
            {
                _logFullness = value;
                OnPropertyChanged(nameof(LogFullness));
            }
        }

        /// <summary>
        ///     Gets whether the log is more than 80 % full.
        /// </summary>
        public bool IsLogFilled
        {
            get { return _isLogFilled; }
            private set
            {
                _isLogFilled = value;
                OnPropertyChanged(nameof(IsLogFilled));
            }
        }

        /// <summary>
        /// Null is checked before length, so a null buffer gives ArgumentNullException rather than
        /// ArgumentException.
        /// </summary>
        public override void FromBinary(Configuration configuration, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            if (data.Length != SizeOf)
                throw new ArgumentException("Not a valid length of the data.");

            base.FromBinary(configuration, data);
            // Read in the machine's byte order after the base fields are decoded.
            LogSize = BitConverter.ToUInt16(data, 2);
        }
    }

    public class LogItem : StateBase
    {
        public const ushort SIZE = 16;

        private TimeSpan _time;

        public LogItem() { }

        /// <summary>
        /// The state argument is dereferenced without a check, so it must not be null.
        /// </summary>
        public LogItem(TimeSpan time, StateBase state)
        {
            Time = time;

            ResetCauses = state.ResetCauses;
            Errors = state.Errors;
            Mode = state.Mode;
            Throttle = state.Throttle;
            VoltageInput = state.VoltageInput;
            Current = state.Current;
            Temperature = state.Temperature;
            MotorTemperature = state.MotorTemperature;
            Rpm = state.Rpm;
        }

        /// <summary>
        ///     Gets or sets the time of the data in the log.
        /// </summary>
        /// <remarks>
        ///     Rounded to 256ms intervals.
        /// </remarks>
        public TimeSpan Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        /// <summary>
        /// "g" is the general short TimeSpan format, which omits trailing fractional zeros.
        /// </summary>
        public string TimeStr => Time.ToString("g");

        public string Note { get; set; }

        public override void FromBinary(Configuration configuration, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            if (data.Length != SIZE)
                throw new ArgumentException("Not a valid length of the data.");

            base.FromBinary(configuration, data);

            ushort time = BitConverter.ToUInt16(data, 2);
            // Mask lower 15 bits (lower bit is reset cause)
            time = (ushort)((time >> 1) & 0x7FFF);

            // Example: a raw word of 0x0007 shifts to 3, giving 768 ms; the largest 15-bit value,
            // 32767, gives about 2 h 19 min.
            Time = new TimeSpan(256 * time * TimeSpan.TicksPerMillisecond);
        }

        public override string ToString()
        {
            return Time.ToString();
        }
    }

    public class Curve : System.Collections.Generic.IEnumerable<float>
    {
        private float[] _data;

        public Curve()
        {
            // 101 entries, indices 0 through 100.
            _data = new float[101];
        }

        public event EventHandler Changed;

        void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public int Length => _data.Length;

        public float this[int index]
        {
            get { return _data[index]; }
            // Each single write raises Changed, so filling many points this way fires once per
            // point; SetSource fires once.
            set 
            {
                _data[index] = value;
                OnChanged();
            }
        }

        public void SetSource(float[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The caller's array is kept, not copied, so later writes to it bypass Changed; its
            // length replaces 101 and Length follows it.
            _data = data;
            OnChanged();
        }

        public System.Collections.Generic.IEnumerator<float> GetEnumerator()
        {
            return _data.AsEnumerable().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _data.GetEnumerator();
        }
    }
}
