/*
 * Restricts the toolkit's TimeSpanUpDown to a minutes, colon and seconds layout. The base type
 * keeps its segment list in a private field of an internal element type, so both are reached by
 * reflection. The override empties that list, appends three segment descriptions built by
 * instantiateDateTimeInfo, and re-parses any existing value so it splits across the new segments.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xceed.Wpf.Toolkit;

namespace Scorpion.Lib.UI.Controls
{
    public class TimeSpanUpDownHHMM : TimeSpanUpDown
    {
        /// <summary>
        /// NonPublic is included so the private list field can be found.
        /// </summary>
        private BindingFlags bindFlags = BindingFlags.Instance | BindingFlags.Static| BindingFlags.Public | BindingFlags.NonPublic;

        protected override void InitializeDateTimeInfoList()
        {
            var t = typeof(TimeSpanUpDown);
            // Assembly.GetType returns null when the name is absent, so later reflection calls
            // depend on these internal names matching.
            var tDateTimeInfo = t.Assembly.GetType("Xceed.Wpf.Toolkit.DateTimeInfo");
            var tList = typeof(List<>).MakeGenericType(tDateTimeInfo);

            var listField = t.GetField("_dateTimeInfoList", bindFlags);
            var list = listField.GetValue(this);

            // Clearing first keeps the base class's default segments from remaining next to the
            // new ones.
            var listMethod = tList.GetMethod("Clear");
            listMethod.Invoke(list, new object[0]);

            // NOTE: need to copy this from the assembly as it has protection level assembly only
            object[] timeParts = {	instantiateDateTimeInfo(tDateTimeInfo, DateTimePart.Minute, 2, "mm", null, false),
                                instantiateDateTimeInfo(tDateTimeInfo, DateTimePart.Other, 2, null, ":", true),
                                instantiateDateTimeInfo(tDateTimeInfo, DateTimePart.Second, 2, "ss", null, false) };

            foreach (var info in timeParts)
            {
                // Parts are appended in array order, so the control reads minutes, colon, seconds.
                listMethod = tList.GetMethod("Add");
                listMethod.Invoke(list, new[] { info });
            }

           // Re-parsing runs only when a value is set, so an empty control stays empty.
           if(this.Value.HasValue)
           {
               var parseMethod = t.GetMethod("ParseValueIntoTimeSpanInfo",BindingFlags.Instance | BindingFlags.NonPublic);
               parseMethod.Invoke(this,new object[0]);
            }
        }

        /// <summary>
        /// Builds one segment description through its parameterless constructor, then sets five
        /// properties by name.
        /// </summary>
        protected object instantiateDateTimeInfo(Type type, DateTimePart partType, int length, string format, string content, bool isReadOnly)
        {

            var dateTimeInfo = Activator.CreateInstance(type);
            type.GetProperty("Type").SetValue(dateTimeInfo, partType, new object[0]);
            type.GetProperty("Length").SetValue(dateTimeInfo, length, new object[0]);
            type.GetProperty("Format").SetValue(dateTimeInfo, format, new object[0]);
            type.GetProperty("Content").SetValue(dateTimeInfo, content, new object[0]);
            type.GetProperty("IsReadOnly").SetValue(dateTimeInfo, isReadOnly, new object[0]);

            return dateTimeInfo;

        }


    }
}
