/*
 * Forwards log4net output to .NET event subscribers: the constructor adds a MemoryAppender to the
 * root logger and starts a timer, and each tick pops the buffered events and raises LogMessage for
 * those at or above LogLevel. Handlers run on the timer's thread-pool thread, not on the thread
 * that logged. Loggers that pass events up to the root feed this buffer until Dispose stops the
 * timer and detaches the appender.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Appender;
using System.Timers;
using log4net.Core;

namespace FennoRel.Log4net
{
    public class LogEventRaiser : IDisposable
    {
        #region Properties

        public Level LogLevel{ get; set; }

        /// <summary>
        /// Reads and writes the timer directly, so a new value takes effect on the running timer;
        /// the constructor sets 1000 ms.
        /// </summary>
        public int Interval { get { return (int)logTimer.Interval; } set { logTimer.Interval = value; } }
        #endregion

        #region Events
        public delegate void LogMessageDelegate(object sender, LogEventArgs e);
        private LogMessageDelegate logMessage;

        public event LogMessageDelegate LogMessage
        {
            add
            {
                LogMessageDelegate logMessageDelegate;
                // Subscribing swaps in the combined delegate with Interlocked.CompareExchange and
                // retries if another thread changed the field in between, so concurrent add and
                // remove calls lose no handler and need no lock.
                LogMessageDelegate check = this.logMessage;
                do
                {
                    logMessageDelegate = check;
                    LogMessageDelegate updated = (LogMessageDelegate)Delegate.Combine(logMessageDelegate, value);
                    check = System.Threading.Interlocked.CompareExchange<LogMessageDelegate>(ref this.logMessage, updated, logMessageDelegate);
                }
                while (check != logMessageDelegate);
            }
            remove
            {
                LogMessageDelegate logMessageDelegate;
                LogMessageDelegate check = this.logMessage;
                do
                {
                    logMessageDelegate = check;
                    LogMessageDelegate updated = (LogMessageDelegate)Delegate.Remove(logMessageDelegate, value);
                    check = System.Threading.Interlocked.CompareExchange<LogMessageDelegate>(ref this.logMessage, updated, logMessageDelegate);
                }
                while (check != logMessageDelegate);
            }
        }


        protected virtual void OnLogMessage(LoggingEvent logEvent)
        {
            if (logMessage != null)
                logMessage(this, new LogEventArgs()
                {
                    Message = logEvent.RenderedMessage,
                    TimeStamp = logEvent.TimeStamp,
                    RawEvent = logEvent
                });
        }
        #endregion

        #region Definitions
        ILog log = LogManager.GetLogger(typeof(LogEventRaiser));
        MemoryAppender appender = new MemoryAppender();
        System.Timers.Timer logTimer = new System.Timers.Timer();

        #endregion



        #region Constructor
        public LogEventRaiser()
        {
            this.Interval = 1000;
            this.LogLevel = log4net.Core.Level.Info;

            // The as cast yields null when the default repository is not a log4net Hierarchy, and
            // the next line then throws; setting Configured marks the repository as set up.
            var hierarchy = LogManager.GetRepository() as log4net.Repository.Hierarchy.Hierarchy;
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;
            appender.ActivateOptions();
            logTimer.Interval = this.Interval;
            logTimer.Elapsed += new ElapsedEventHandler(logTimer_Elapsed);
            logTimer.Start();

        }
        #endregion

        /// <summary>
        /// Stops the timer and takes the appender off the root logger again.
        /// </summary>
        public void Dispose()
        {
            logTimer.Dispose();
            (LogManager.GetRepository() as log4net.Repository.Hierarchy.Hierarchy).Root.RemoveAppender(appender);
        }

        void logTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // PopAllEvents empties the buffer, so events below LogLevel are dropped, not kept;
            // with LogLevel Info a Warn event is raised and a Debug event discarded.
            foreach(var item in appender.PopAllEvents())
            {
                if(item.Level.Value >= LogLevel.Value)
                    OnLogMessage(item);
            }
        }
    }
}
