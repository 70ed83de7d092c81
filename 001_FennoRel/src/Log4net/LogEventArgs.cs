/*
 * Carries one log4net event to LogMessage handlers: rendered message, timestamp and the raw event.
 */
using System;
using log4net.Core;

namespace FennoRel.Log4net
{
    public class LogEventArgs : EventArgs
    {
        public DateTime TimeStamp { get; set; }

        public string Message { get; set; }

        public LoggingEvent RawEvent { get; set; }
    }
}
