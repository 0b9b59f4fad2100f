/*
 * Countdown timer control that binds to itself and counts down from the time in the picker.
 * startTimer saves the picked time and the start moment, then enables a 100 ms timer. Each tick
 * works out the remaining time from the wall clock and sets PickerTime. Once the time goes
 * negative, the control marks itself ringing, clamps to zero and loops the alarm sound. stopTimer
 * silences the alarm and puts the saved time back in the picker.
 */
using System;
using System.ComponentModel;
using System.Media;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scorpion.Lib.UI.Controls;
using Scorpion.Properties;

namespace Scorpion.Controls
{
    /// <summary>
    /// Interaction logic for TimerControl.xaml
    /// </summary>
    public partial class TimerControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created disabled, so nothing counts down until startTimer enables it.
        /// </summary>
        private readonly Timer timer;
        private TimeSpan _pickerTime = TimeSpan.Zero;
        private bool _isRinging;
        private bool _isRunning;
        private DateTime timerStartedAt;
        private SoundPlayer soundPlayer = new SoundPlayer(Scorpion.Properties.Resources.AlarmSound);
        /// <summary>
        /// Time the countdown subtracts from; stopTimer restores it.
        /// </summary>
        private TimeSpan lastPickerTime;

        public TimerControl()
        {
            InitializeComponent();
            timer = initTimer();
            // Bindings in the markup resolve PickerTime, IsRinging and IsRunning against this
            // control.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Timer initTimer()
        {
            var t = new Timer(100);
            t.Elapsed += OnTimedEvent;
            t.AutoReset = true;
            t.Enabled = false;
            return t;
        }

        public TimeSpan PickerTime
        {
            get { return _pickerTime; }
            set
            {
                _pickerTime = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsRinging
        {
            get { return _isRinging; }
            set
            {
                _isRinging = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                NotifyPropertyChanged();
            }
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // While ringing, ticks are ignored, so PickerTime stays at zero until stopTimer clears
            // the flag.
            if (IsRinging)
            {
                return;
            }

            // Using elapsed wall-clock time rather than a tick count avoids drift from late ticks;
            // for example, 5:00 picked with 2:30 elapsed gives 2:30.
            PickerTime = lastPickerTime - (DateTime.Now - timerStartedAt);
            // Only a strictly negative value rings, so a remainder of exactly zero waits one more
            // tick.
            if (PickerTime.TotalSeconds < 0)
            {
                IsRinging = true;
                PickerTime = TimeSpan.Zero;
                playAlarm();
            }
        }

        private void start_Click(object sender, RoutedEventArgs e)
        {
            startTimer();
        }

        private void stop_Click(object sender, RoutedEventArgs e)
        {
            stopTimer();
        }

        private void toggle_Click(object sender, RoutedEventArgs e)
        {
            if (IsRunning) stopTimer();
            else startTimer();
        }

        private void startTimer()
        {
            // Restarting while running snapshots the remaining time shown, which then becomes the
            // value that stop restores.
            lastPickerTime = PickerTime;
            timerStartedAt = DateTime.Now;
            timer.Start();
            IsRunning = true;
        }

        private void stopTimer()
        {
            timer.Stop();
            IsRinging = false;
            IsRunning = false;
            stopAlarm();
            // Resets to the time from the last start, not to what remained.
            PickerTime = lastPickerTime;
        }

        private void playAlarm()
        {
            try
            {
                soundPlayer.PlayLooping();
            }
            catch (Exception ex)
            {
                // IsRinging stays true after a sound failure.
                MessageBox.Show(ex.Message, "Error playing sound");
            }
        }

        private void stopAlarm()
        {
            soundPlayer.Stop();
        }

        private void timePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return starts or restarts whether or not the timer is running.
                startTimer();
            }
        }
    }
}
