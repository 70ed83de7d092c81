/*
 * Holds the static logging state for one sync pass: the current resource, a session id and the
 * connection string. Log writes a row to CalendarImportLogs and repeats the line to log4net when a
 * logger is set. Any Log call that receives an exception marks the resource's last sync as
 * unsuccessful. Ress must be set before Log or Debug is called, because both read Ress.RessID.
 */
using System;
using log4net;

namespace CalendarSync.Help
{
    public static class Logger
    {
        #region Fields

        private static Ress ress;
        private static string sessionId;
        private static string connectionString;
        public static ILog Log4Net;
        #endregion

        #region Properties

        public static string ConnectionString
        {
            set { connectionString = value; }
            get { return connectionString; }
        }

        
        public static string SessionId
        {
            get { return sessionId; }
            set { sessionId = value; }
        }

        public static Ress Ress
        {
            get { return ress; }
            set { ress = value; }
        }

        #endregion

        /// <summary>
        /// Each call opens its own data context and submits straight away, so log rows are saved
        /// separately from the caller's context.
        /// </summary>
        public static void Log(string msg, Exception ex = null)
        {
            using (var conn = new DataClassesDataContext(ConnectionString))
            {
                string error = ex != null ? ex.Message : null;
                string stacktrace = ex != null ? ex.ToString() : null;
                var logLine = string.Format("{1}: {2}/{3} - {0}", msg, DateTime.Now, Ress.RessID, Ress.CalendarImportUser);
                if (Log4Net != null) Log4Net.Info(logLine);
                // The stack trace is never empty when an exception is given, because ToString
                // includes the exception type.
                if (!string.IsNullOrEmpty(stacktrace)) Ress.CalenderImportLastSyncSuccessful = false;
                var message = new CalendarImportLog
                {
                    Created = DateTime.Now,
                    Exception = stacktrace,
                    ExceptionMessage = error,
                    MessageText = msg,
                    ResourceId = Ress.RessID,
                    SessionId = SessionId
                };
                conn.CalendarImportLogs.InsertOnSubmit(message);
                conn.SubmitChanges();
            }
            
        }

        /// <summary>
        /// Writes only to log4net and never to the database.
        /// </summary>
        public static void Debug(string msg)
        {
            var logLine = string.Format("DEBUG: {1}: {2} - {0}", msg, DateTime.Now, Ress.RessID);
            if (Log4Net != null) Log4Net.Debug(logLine);
        }
    }
}
