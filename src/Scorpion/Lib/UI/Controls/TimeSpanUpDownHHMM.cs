using System;
using System.Collections.Generic;
using System.Reflection;
using Xceed.Wpf.Toolkit;

namespace Scorpion.Lib.UI.Controls
{
    /// <summary>
    /// Time span editor whose segments are replaced with a two-digit "mm", a read-only ":" and a
    /// two-digit "ss".
    /// </summary>
    public class TimeSpanUpDownHHMM : TimeSpanUpDown
    {
        private BindingFlags bindFlags = BindingFlags.Instance | BindingFlags.Static| BindingFlags.Public | BindingFlags.NonPublic;

        protected override void InitializeDateTimeInfoList()
        {
            var t = typeof(TimeSpanUpDown);
            var tDateTimeInfo = t.Assembly.GetType("Xceed.Wpf.Toolkit.DateTimeInfo");
            var tList = typeof(List<>).MakeGenericType(tDateTimeInfo);

            var list = Activator.CreateInstance(tList);
            var pInfo= t.GetField("_dateTimeInfoList", bindFlags);
            // The base class's private list is fetched and edited in place, so the base control
            // keeps using the same instance.
            list = pInfo.GetValue(this);

            var mInfo = tList.GetMethod("Clear");
            mInfo.Invoke(list, new object[0]);

            // NOTE: need to copy this from the assembly as it has protection level assembly only
            object[] daytimeArray = {	instantiateDateTimeInfo(tDateTimeInfo, DateTimePart.Minute, 2, "mm", null, false),
                                instantiateDateTimeInfo(tDateTimeInfo, DateTimePart.Other, 2, null, ":", true),
                                instantiateDateTimeInfo(tDateTimeInfo, DateTimePart.Second, 2, "ss", null, false) };

            foreach (var info in daytimeArray)
            {
                mInfo = tList.GetMethod("Add");
                mInfo.Invoke(list, new[] { info });
            }

           // An existing value is parsed again so its text matches the new segment layout.
           if(this.Value.HasValue)
           {
               var m2Info = t.GetMethod("ParseValueIntoTimeSpanInfo",BindingFlags.Instance | BindingFlags.NonPublic);
               m2Info.Invoke(this,new object[0]);
            }
        }

        /// <summary>
        /// Sets each segment property by reflection; a renamed property in the toolkit makes
        /// GetProperty return null and this throws.
        /// </summary>
        protected object instantiateDateTimeInfo(Type type, DateTimePart partType, int lenght, string format, string content, bool isReadOnly)
        {

            var defInstance = Activator.CreateInstance(type);
            type.GetProperty("Type").SetValue(defInstance, partType, new object[0]);
            type.GetProperty("Length").SetValue(defInstance, lenght, new object[0]);
            type.GetProperty("Format").SetValue(defInstance, format, new object[0]);
            type.GetProperty("Content").SetValue(defInstance, content, new object[0]);
            type.GetProperty("IsReadOnly").SetValue(defInstance, isReadOnly, new object[0]);

            return defInstance;

        }


    }
}
