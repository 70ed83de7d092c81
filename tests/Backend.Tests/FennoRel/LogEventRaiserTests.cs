/*
 * Checks that LogEventRaiser passes log4net events to its LogMessage handlers with the rendered
 * message and time stamp, and that it filters them by LogLevel, with Info as the default. Each run
 * tags its messages with a new GUID. Events from other tests or from raisers created earlier fail
 * the tag check and are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FennoRel.Log4net;
using log4net;
using log4net.Core;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class LogEventRaiserTests
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogEventRaiserTests));

        /// <summary>
        /// Logs one message at each level and returns the levels of the tagged messages the
        /// raiser reports on its timer (every second).
        /// </summary>
        private static List<string> RaisedLevels(Level logLevel)
        {
            string tag = Guid.NewGuid().ToString("N");
            var raised = new List<LogEventArgs>();
            var raiser = new LogEventRaiser();
            // Null keeps the raiser's default level.
            if (logLevel != null)
            {
                raiser.LogLevel = logLevel;
            }
            // The handler may run on the raiser's timer thread, so the list is locked here and at
            // every read below.
            raiser.LogMessage += (sender, e) =>
            {
                if (e.Message.StartsWith(tag))
                {
                    lock (raised)
                    {
                        raised.Add(e);
                    }
                }
            };

            log.Debug(tag + " debug");
            log.Info(tag + " info");
            log.Warn(tag + " warn");
            log.Error(tag + " error");

            // The error is logged last, so once it is raised every earlier event has been seen.
            Func<bool> errorRaised = () =>
            {
                lock (raised)
                {
                    return raised.Any(e => e.RawEvent.Level == Level.Error);
                }
            };
            // Polls up to 50 times at 100 ms, about five seconds, and stops as soon as the error
            // event arrives.
            for (int i = 0; i < 50 && !errorRaised(); i++)
            {
                Thread.Sleep(100);
            }

            lock (raised)
            {
                Assert.All(raised, e => Assert.Equal(e.RawEvent.RenderedMessage, e.Message));
                Assert.All(raised, e => Assert.Equal(e.RawEvent.TimeStamp, e.TimeStamp));
                // Level names are returned in the order they were raised, and the tests compare
                // them in that order.
                return raised.Select(e => e.RawEvent.Level.Name).ToList();
            }
        }

        [Fact]
        public void LogMessage_RaisesEventsAtInfoAndAboveOnTimerByDefault()
        {
            // Debug is missing from the expected list, which shows the default level is Info.
            Assert.Equal(new[] { "INFO", "WARN", "ERROR" }, RaisedLevels(null));
        }

        [Fact]
        public void LogMessage_SkipsEventsBelowLogLevel()
        {
            Assert.Equal(new[] { "ERROR" }, RaisedLevels(Level.Error));
        }
    }
}
