/*
 * Holds a mutable two-dimensional point with double coordinates and reports each change to X or Y
 * through INotifyPropertyChanged, so bound listeners see updates.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Scorpion.Lib
{
    public class Point2D: INotifyPropertyChanged
    {
        private double _x;
        private double _y;

        //parameters and ctors
        public Point2D(double x, double y)
        {
            // Fields are written directly, so construction raises no PropertyChanged event.
            _x = x;
            _y = y;
        }

        public Point2D() : this(0, 0)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills propertyName with the calling property's name, so X's setter
            // reports "X"; the null check skips raising when nothing is subscribed.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region properties


        public double X
        {
            get { return _x; }
            set
            {
                // The event fires on every set, even when the new value equals the old one.
                _x = value;
                OnPropertyChanged();
            }
        }

        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
