/*
 * Stand-in for the Google Data (GData) Calendar client library and the Google Calendar server behind
 * it. The "server" keeps each user's calendars and events in memory (see CalendarServer in
 * Calendar.cs). This file holds the small elements an entry carries: place, times, reminders,
 * extended properties and the enumeration-like status values.
 */
using System;

namespace Google.GData.Extensions
{
    /// <summary>
    /// Where an event or a calendar takes place.
    /// </summary>
    public class Where
    {
        public Where()
        {
        }

        public Where(string rel, string label, string valueString)
        {
            Rel = rel;
            Label = label;
            ValueString = valueString;
        }

        public string ValueString { get; set; }

        internal string Rel { get; set; }

        internal string Label { get; set; }

        internal Where Copy()
        {
            return new Where(Rel, Label, ValueString);
        }
    }

    /// <summary>
    /// One occurrence of an event: start, end and whether it lasts whole days.
    /// </summary>
    public class When
    {
        public When(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool AllDay { get; set; }

        internal When Copy()
        {
            return new When(StartTime, EndTime) { AllDay = AllDay };
        }
    }

    /// <summary>
    /// A reminder shown some minutes before an event.
    /// </summary>
    public class Reminder
    {
        public enum ReminderMethod
        {
            alert
        }

        public int Minutes { get; set; }

        public ReminderMethod Method { get; set; }

        internal Reminder Copy()
        {
            return new Reminder { Minutes = Minutes, Method = Method };
        }
    }

    /// <summary>
    /// A name/value pair the client stores with an event (gd:extendedProperty).
    /// </summary>
    public class ExtendedProperty
    {
        internal const string XmlName = "extendedProperty";
        internal const string XmlNamespace = "http://schemas.google.com/g/2005";

        public ExtendedProperty(string value, string name)
        {
            Value = value;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The value read as an integer; 0 when it is not a number.
        /// </summary>
        public int IntegerValue
        {
            get
            {
                int result;
                int.TryParse(Value, out result);
                return result;
            }
        }

        internal string Value { get; private set; }

        internal ExtendedProperty Copy()
        {
            return new ExtendedProperty(Value, Name);
        }
    }

    /// <summary>
    /// A status value of an event (status, visibility, transparency) given as a schema URI.
    /// </summary>
    public class EnumConstruct
    {
        internal EnumConstruct(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
