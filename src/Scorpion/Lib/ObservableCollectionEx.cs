using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Scorpion.Lib
{
    /// <summary>
    /// An observable collection whose notifications can be held back during a bulk change, and
    /// which picks out its filter entries with a predicate.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private readonly Func<T, bool> _isFilter;
        private bool _suspended;

        /// <summary>
        /// isFilter tells which items are filter entries; null means none are.
        /// </summary>
        public ObservableCollectionEx(Func<T, bool> isFilter)
        {
            _isFilter = isFilter;
        }

        /// <summary>
        /// The items that start a new section of the collection, in order.
        /// </summary>
        public IEnumerable<T> Filters
        {
            get { return _isFilter == null ? Enumerable.Empty<T>() : this.Where(_isFilter); }
        }

        public void SuspendCollectionChanged()
        {
            _suspended = true;
        }

        /// <summary>
        /// Ends a bulk change with one Reset notification.
        /// </summary>
        public void ResumeCollectionChanged()
        {
            _suspended = false;
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suspended)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suspended)
                base.OnPropertyChanged(e);
        }
    }
}
