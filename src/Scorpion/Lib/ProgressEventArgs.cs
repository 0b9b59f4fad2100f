using System;

namespace Scorpion.Lib
{
    /// <summary>
    /// Progress event args class
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// min value for progress
        /// </summary>
        public Decimal Min { get; private set; }
        /// <summary>
        /// max value for progress
        /// </summary>
        public Decimal Max { get; private set; }
        /// <summary>
        /// current progress value
        /// </summary>
        public Decimal Value { get; private set; }
        /// <summary>
        /// progress description
        /// </summary>
        public String Description { get; private set; }
        /// <summary>
        /// Так называемый marquee - когда прогресс анимируется просто по кругу.
        /// </summary>
        public Boolean Marquee { get; private set; }
        /// <summary>
        /// Отмена прогресса
        /// </summary>
        public Boolean Cancel { get; set; }
        /// <summary>
        /// пользовательское свойство
        /// </summary>
        public Object UserState { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Установка всех свойств контрола (кроме Marquee)
        /// </summary>
        public ProgressEventArgs(Decimal min, Decimal max, Decimal value, String description, Object userState = null)
        {
            // Min, Max and Value are stored as given; nothing checks that Min is at most Max or
            // that Value lies between them.
            Min = min;
            Max = max;
            Value = value;
            Description = description;
            Marquee = false;
            // A fresh event never starts cancelled; a handler sets Cancel to true to ask the
            // raiser to stop.
            Cancel = false;
            UserState = userState;
        }
        /// <summary>
        /// Так называемый marquee - когда прогресс анимируется просто по кругу.
        /// </summary>
        public ProgressEventArgs(String description, Object userState = null)
        {
            // Marquee mode has no real range, so it uses a fixed 0 to 100 range with Value at 0.
            Min = 0;
            Max = 100;
            Value = 0;
            Description = description;
            // This is the only constructor that turns Marquee on.
            Marquee = true;
            Cancel = false;
            UserState = userState;
        }
        #endregion
    }
}
