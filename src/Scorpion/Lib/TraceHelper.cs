using System;

namespace Scorpion.Lib
{
    /// <summary>
    /// Extension methods to simplify logger pattern
    /// </summary>
    public static class TraceHelper
    {
        /// <summary>
        /// Returns the logger for this class
        /// </summary>
        public static log4net.ILog Log(this object obj)
        {
            // The logger is looked up by the runtime type of obj, so a derived class logs under
            // its own name, not the base class. A null obj throws NullReferenceException here.
            return log4net.LogManager.GetLogger(obj.GetType());
        }
        /// <summary>
        /// Logs the message for a fatal event
        /// </summary>
        public static void LogFatal(this object obj, object msg, Exception ex = null)
        {
            // The exception goes to log4net as a separate argument so appenders can render its
            // stack trace. Each Log* method below follows the same pattern at its own level.
            if (ex != null)
                 obj.Log().Fatal(msg, ex); 
            else obj.Log().Fatal(msg); 
        }
        /// <summary>
        /// Logs the message for a error event
        /// </summary>
        public static void LogError(this object obj, object msg, Exception ex = null)
        {
            if (ex != null)
                 obj.Log().Error(msg, ex); 
            else obj.Log().Error(msg); 
        }
        /// <summary>
        /// Logs the message for a warning event
        /// </summary>
        public static void LogWarn(this object obj, object msg, Exception ex = null)
        {
            if (ex != null)
                 obj.Log().Warn(msg, ex); 
            else obj.Log().Warn(msg); 
        }
        /// <summary>
        /// Logs the message for a informative event
        /// </summary>
        public static void LogInfo(this object obj, object msg, Exception ex = null)
        {
            if (ex != null)
                 obj.Log().Info(msg, ex); 
            else obj.Log().Info(msg); 
        }
        /// <summary>
        /// Logs the message for a debug event
        /// </summary>
        public static void LogDebug(this object obj, object msg, Exception ex = null)
        {
            if (ex != null)
                 obj.Log().Debug(msg, ex); 
            else obj.Log().Debug(msg); 
        }
    }
}
