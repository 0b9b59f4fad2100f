// Stand-in for the Xceed WPF toolkit (not served here): the time span editor with the members the
// configurator reaches, directly and by reflection; it keeps its value and draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimePart
    {
        Day,
        Hour,
        Minute,
        Second,
        Other
    }

    /// <summary>
    /// One part of the edited text: a number with its format, or fixed text.
    /// </summary>
    internal class DateTimeInfo
    {
        public DateTimePart Type { get; set; }
        public int Length { get; set; }
        public string Format { get; set; }
        public string Content { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class TimeSpanUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TimeSpan?), typeof(TimeSpanUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimeSpanUpDown)d).ParseValueIntoTimeSpanInfo()));

        private readonly List<DateTimeInfo> _dateTimeInfoList = new List<DateTimeInfo>();

        public TimeSpanUpDown()
        {
            InitializeDateTimeInfoList();
        }

        public TimeSpan? Value
        {
            get { return (TimeSpan?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The value as the parts show it.
        /// </summary>
        public string Text { get; private set; }

        protected virtual void InitializeDateTimeInfoList()
        {
            _dateTimeInfoList.Clear();
            _dateTimeInfoList.Add(new DateTimeInfo { Type = DateTimePart.Hour, Length = 2, Format = "hh" });
            _dateTimeInfoList.Add(new DateTimeInfo { Type = DateTimePart.Other, Length = 1, Content = ":", IsReadOnly = true });
            _dateTimeInfoList.Add(new DateTimeInfo { Type = DateTimePart.Minute, Length = 2, Format = "mm" });
        }

        private void ParseValueIntoTimeSpanInfo()
        {
            TimeSpan value = Value ?? TimeSpan.Zero;
            Text = string.Concat(_dateTimeInfoList.Select(info => info.Type == DateTimePart.Other ? info.Content : value.ToString(info.Format)));
        }
    }
}
