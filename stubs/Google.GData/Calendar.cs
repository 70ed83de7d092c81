/*
 * Stand-in for the Google Data (GData) Calendar client library and the Google Calendar server behind
 * it. The "server" (CalendarServer below) keeps each user's calendars and events in memory, keyed by
 * user name; users are added with CalendarService.RegisterUser. The client classes (service, queries,
 * feeds, entries) send every request to it, so what one call stores the next call reads back.
 *
 * Feed URIs understood (scheme and host are not checked):
 *   /calendar/feeds/default/allcalendars/full   all calendars of the signed-in user
 *   /calendar/feeds/default/owncalendars/full   the same list; inserting a CalendarEntry here creates a calendar
 *   /calendar/feeds/{calendarId}/private/full   events of one calendar ("default" = primary calendar);
 *                                               inserting an EventEntry here creates an event
 * Calendar entry ids are "http://www.google.com/calendar/feeds/default/calendars/{escaped calendarId}",
 * event entry ids are "http://www.google.com/calendar/feeds/{escaped calendarId}/events/{eventId}".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    /// <summary>
    /// Client of the calendar server for one user.
    /// </summary>
    public class CalendarService
    {
        public CalendarService(string applicationName)
        {
        }

        public GDataCredentials Credentials { get; private set; }

        /// <summary>
        /// Adds a user to the in-memory server (or changes the password of a known one). A new user
        /// gets a primary calendar whose id and title are the user name.
        /// </summary>
        public static void RegisterUser(string username, string password)
        {
            CalendarServer.RegisterUser(username, password);
        }

        /// <summary>
        /// Sets the user name and password sent with every later request; they are checked by the
        /// server on each request, not here.
        /// </summary>
        public void setUserCredentials(string username, string password)
        {
            Credentials = new GDataCredentials(username, password);
        }

        public CalendarFeed Query(CalendarQuery query)
        {
            var feed = new CalendarFeed();
            foreach (var entry in CalendarServer.QueryCalendars(Credentials, query.Uri))
            {
                entry.Service = this;
                feed.Entries.Add(entry);
            }
            return feed;
        }

        public EventFeed Query(EventQuery query)
        {
            var feed = new EventFeed();
            foreach (var entry in CalendarServer.QueryEvents(Credentials, query))
            {
                entry.Service = this;
                feed.Entries.Add(entry);
            }
            return feed;
        }

        public CalendarEntry Insert(Uri feedUri, CalendarEntry entry)
        {
            var stored = CalendarServer.InsertCalendar(Credentials, feedUri, entry);
            stored.Service = this;
            return stored;
        }

        public EventEntry Insert(Uri feedUri, EventEntry entry)
        {
            var stored = CalendarServer.InsertEvent(Credentials, feedUri, entry);
            stored.Service = this;
            return stored;
        }
    }

    /// <summary>
    /// Query of a calendar list feed.
    /// </summary>
    public class CalendarQuery
    {
        public Uri Uri { get; set; }
    }

    /// <summary>
    /// Query of the event feed of one calendar. StartTime/EndTime keep only the events that overlap
    /// that window; NumberToRetrieve (when above 0) caps the number of entries.
    /// </summary>
    public class EventQuery
    {
        public Uri Uri { get; set; }

        public int NumberToRetrieve { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }
    }

    /// <summary>
    /// Result of a calendar list query; the entries are CalendarEntry objects.
    /// </summary>
    public class CalendarFeed
    {
        internal CalendarFeed()
        {
            Entries = new List<AtomEntry>();
        }

        public List<AtomEntry> Entries { get; private set; }
    }

    /// <summary>
    /// Result of an event query; the entries are EventEntry objects ordered by start time.
    /// </summary>
    public class EventFeed
    {
        internal EventFeed()
        {
            Entries = new List<AtomEntry>();
        }

        public List<AtomEntry> Entries { get; private set; }
    }

    /// <summary>
    /// One calendar of a user.
    /// </summary>
    public class CalendarEntry : AtomEntry
    {
        public CalendarEntry()
        {
            Summary = new AtomTextConstruct();
        }

        public AtomTextConstruct Summary { get; private set; }

        public bool Hidden { get; set; }

        public string Color { get; set; }

        public Where Location { get; set; }

        internal string CalendarId { get; set; }

        internal CalendarService Service { get; set; }

        /// <summary>
        /// Deletes this calendar and all its events from the server.
        /// </summary>
        public void Delete()
        {
            if (Service == null || CalendarId == null)
            {
                throw new InvalidOperationException("The calendar entry was not read from the server.");
            }
            CalendarServer.DeleteCalendar(Service.Credentials, CalendarId);
        }

        internal CalendarEntry Copy()
        {
            var copy = new CalendarEntry
            {
                Id = Id,
                CalendarId = CalendarId,
                Hidden = Hidden,
                Color = Color,
                Location = Location == null ? null : Location.Copy()
            };
            copy.Title.Text = Title.Text;
            copy.Summary.Text = Summary.Text;
            return copy;
        }
    }

    /// <summary>
    /// One event of a calendar.
    /// </summary>
    public class EventEntry : AtomEntry
    {
        internal const string Confirmed = "http://schemas.google.com/g/2005#event.confirmed";
        internal const string DefaultVisibility = "http://schemas.google.com/g/2005#event.default";
        internal const string Opaque = "http://schemas.google.com/g/2005#event.opaque";

        public EventEntry()
        {
            Content = new AtomContent();
            Locations = new List<Where>();
            Times = new List<When>();
            Reminders = new List<Reminder>();
            ExtensionElements = new List<ExtendedProperty>();
            Status = new EnumConstruct(Confirmed);
            EventVisibility = new EnumConstruct(DefaultVisibility);
            EventTransparency = new EnumConstruct(Opaque);
        }

        public AtomContent Content { get; private set; }

        public List<Where> Locations { get; private set; }

        public List<When> Times { get; private set; }

        public List<Reminder> Reminders { get; private set; }

        public List<ExtendedProperty> ExtensionElements { get; private set; }

        public EnumConstruct Status { get; private set; }

        public EnumConstruct EventVisibility { get; private set; }

        public EnumConstruct EventTransparency { get; private set; }

        /// <summary>
        /// The last segment of the entry id; null until the server has stored the event.
        /// </summary>
        public string EventId
        {
            get
            {
                if (Id == null)
                {
                    return null;
                }
                return Id.AbsoluteUri.Substring(Id.AbsoluteUri.LastIndexOf('/') + 1);
            }
        }

        internal string CalendarId { get; set; }

        internal CalendarService Service { get; set; }

        /// <summary>
        /// The extension elements with the given XML name; only gd:extendedProperty elements exist.
        /// </summary>
        public List<ExtendedProperty> FindExtensions(string localName, string ns)
        {
            if (localName == ExtendedProperty.XmlName && ns == ExtendedProperty.XmlNamespace)
            {
                return ExtensionElements.ToList();
            }
            return new List<ExtendedProperty>();
        }

        /// <summary>
        /// Replaces the stored event with the current state of this entry.
        /// </summary>
        public void Update()
        {
            CheckStored();
            CalendarServer.UpdateEvent(Service.Credentials, CalendarId, this);
        }

        public void Delete()
        {
            CheckStored();
            CalendarServer.DeleteEvent(Service.Credentials, CalendarId, EventId);
        }

        private void CheckStored()
        {
            if (Service == null || CalendarId == null || Id == null)
            {
                throw new InvalidOperationException("The event entry was not read from the server.");
            }
        }

        internal EventEntry Copy()
        {
            var copy = new EventEntry
            {
                Id = Id,
                CalendarId = CalendarId
            };
            copy.Title.Text = Title.Text;
            copy.Content.Content = Content.Content;
            copy.Locations.AddRange(Locations.Select(x => x.Copy()));
            copy.Times.AddRange(Times.Select(x => x.Copy()));
            copy.Reminders.AddRange(Reminders.Select(x => x.Copy()));
            copy.ExtensionElements.AddRange(ExtensionElements.Select(x => x.Copy()));
            copy.Status.Value = Status.Value;
            copy.EventVisibility.Value = EventVisibility.Value;
            copy.EventTransparency.Value = EventTransparency.Value;
            return copy;
        }
    }

    /// <summary>
    /// The in-memory calendar server shared by all services in the process. Entries stored here are
    /// private copies: callers get fresh copies back, so changing an entry only reaches the server
    /// through Update.
    /// </summary>
    internal static class CalendarServer
    {
        private const string FeedsBase = "http://www.google.com/calendar/feeds/";
        private const string CalendarIdBase = FeedsBase + "default/calendars/";

        private static readonly object sync = new object();
        private static readonly Dictionary<string, Account> accounts =
            new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

        private class Account
        {
            public string Password;
            public string PrimaryCalendarId;
            public List<StoredCalendar> Calendars = new List<StoredCalendar>();
        }

        private class StoredCalendar
        {
            public CalendarEntry Entry;
            public List<EventEntry> Events = new List<EventEntry>();
        }

        public static void RegisterUser(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("A user name is required.", "username");
            }
            lock (sync)
            {
                Account account;
                if (accounts.TryGetValue(username, out account))
                {
                    account.Password = password;
                    return;
                }
                account = new Account { Password = password, PrimaryCalendarId = username.ToLowerInvariant() };
                var primary = new CalendarEntry();
                primary.Title.Text = username;
                AddCalendar(account, account.PrimaryCalendarId, primary);
                accounts.Add(username, account);
            }
        }

        public static List<CalendarEntry> QueryCalendars(GDataCredentials credentials, Uri feedUri)
        {
            lock (sync)
            {
                var account = Authenticate(credentials);
                ParseCalendarListFeed(feedUri);
                return account.Calendars.Select(x => x.Entry.Copy()).ToList();
            }
        }

        public static CalendarEntry InsertCalendar(GDataCredentials credentials, Uri feedUri, CalendarEntry entry)
        {
            lock (sync)
            {
                var account = Authenticate(credentials);
                if (ParseCalendarListFeed(feedUri) != "owncalendars")
                {
                    throw new InvalidOperationException("Calendars can only be created in the owncalendars feed.");
                }
                var calendarId = Guid.NewGuid().ToString("N") + "@group.calendar.google.com";
                return AddCalendar(account, calendarId, entry).Entry.Copy();
            }
        }

        public static void DeleteCalendar(GDataCredentials credentials, string calendarId)
        {
            lock (sync)
            {
                var account = Authenticate(credentials);
                var calendar = FindCalendar(account, calendarId);
                if (calendar.Entry.CalendarId == account.PrimaryCalendarId)
                {
                    throw new InvalidOperationException("The primary calendar cannot be deleted.");
                }
                account.Calendars.Remove(calendar);
            }
        }

        public static List<EventEntry> QueryEvents(GDataCredentials credentials, EventQuery query)
        {
            lock (sync)
            {
                var account = Authenticate(credentials);
                var calendar = FindCalendar(account, ParseEventFeed(query.Uri));
                var events = calendar.Events
                    .Where(x => x.Times.Any(t => Overlaps(t, query.StartTime, query.EndTime)))
                    .OrderBy(x => x.Times.Min(t => t.StartTime.ToUniversalTime()))
                    .Select(x => x.Copy());
                if (query.NumberToRetrieve > 0)
                {
                    events = events.Take(query.NumberToRetrieve);
                }
                return events.ToList();
            }
        }

        public static EventEntry InsertEvent(GDataCredentials credentials, Uri feedUri, EventEntry entry)
        {
            lock (sync)
            {
                var account = Authenticate(credentials);
                var calendar = FindCalendar(account, ParseEventFeed(feedUri));
                CheckTimes(entry);
                var stored = entry.Copy();
                stored.CalendarId = calendar.Entry.CalendarId;
                stored.Id = new AtomId(FeedsBase + Uri.EscapeDataString(stored.CalendarId) + "/events/"
                    + Guid.NewGuid().ToString("N"));
                calendar.Events.Add(stored);
                return stored.Copy();
            }
        }

        public static void UpdateEvent(GDataCredentials credentials, string calendarId, EventEntry entry)
        {
            lock (sync)
            {
                var account = Authenticate(credentials);
                var calendar = FindCalendar(account, calendarId);
                var index = calendar.Events.FindIndex(x => x.EventId == entry.EventId);
                if (index < 0)
                {
                    throw new InvalidOperationException("Event not found: " + entry.EventId);
                }
                CheckTimes(entry);
                var stored = entry.Copy();
                stored.Id = calendar.Events[index].Id;
                stored.CalendarId = calendar.Entry.CalendarId;
                calendar.Events[index] = stored;
            }
        }

        public static void DeleteEvent(GDataCredentials credentials, string calendarId, string eventId)
        {
            lock (sync)
            {
                var account = Authenticate(credentials);
                var calendar = FindCalendar(account, calendarId);
                if (calendar.Events.RemoveAll(x => x.EventId == eventId) == 0)
                {
                    throw new InvalidOperationException("Event not found: " + eventId);
                }
            }
        }

        private static Account Authenticate(GDataCredentials credentials)
        {
            if (credentials == null)
            {
                throw new InvalidCredentialsException("No user credentials were set.");
            }
            Account account;
            if (credentials.Username == null
                || !accounts.TryGetValue(credentials.Username, out account)
                || account.Password != credentials.Password)
            {
                throw new InvalidCredentialsException("Invalid credentials");
            }
            return account;
        }

        private static StoredCalendar AddCalendar(Account account, string calendarId, CalendarEntry entry)
        {
            var stored = entry.Copy();
            stored.CalendarId = calendarId;
            stored.Id = new AtomId(CalendarIdBase + Uri.EscapeDataString(calendarId));
            var calendar = new StoredCalendar { Entry = stored };
            account.Calendars.Add(calendar);
            return calendar;
        }

        private static StoredCalendar FindCalendar(Account account, string calendarId)
        {
            if (calendarId == "default")
            {
                calendarId = account.PrimaryCalendarId;
            }
            var calendar = account.Calendars.FirstOrDefault(
                x => string.Equals(x.Entry.CalendarId, calendarId, StringComparison.OrdinalIgnoreCase));
            if (calendar == null)
            {
                throw new InvalidOperationException("Calendar not found: " + calendarId);
            }
            return calendar;
        }

        /// <summary>
        /// The three segments after /calendar/feeds/, unescaped.
        /// </summary>
        private static string[] FeedSegments(Uri feedUri)
        {
            if (feedUri == null)
            {
                throw new ArgumentNullException("feedUri");
            }
            var segments = feedUri.AbsolutePath
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString)
                .ToArray();
            if (segments.Length != 5 || segments[0] != "calendar" || segments[1] != "feeds")
            {
                throw new ArgumentException("Not a calendar feed URI: " + feedUri, "feedUri");
            }
            return segments.Skip(2).ToArray();
        }

        /// <summary>
        /// Checks a calendar list feed URI and returns its kind: allcalendars or owncalendars.
        /// </summary>
        private static string ParseCalendarListFeed(Uri feedUri)
        {
            var segments = FeedSegments(feedUri);
            if (segments[0] != "default" || segments[2] != "full"
                || (segments[1] != "allcalendars" && segments[1] != "owncalendars"))
            {
                throw new ArgumentException("Not a calendar list feed URI: " + feedUri, "feedUri");
            }
            return segments[1];
        }

        /// <summary>
        /// Checks an event feed URI and returns the calendar id in it.
        /// </summary>
        private static string ParseEventFeed(Uri feedUri)
        {
            var segments = FeedSegments(feedUri);
            if (segments[1] != "private" || segments[2] != "full")
            {
                throw new ArgumentException("Not an event feed URI: " + feedUri, "feedUri");
            }
            return segments[0];
        }

        private static void CheckTimes(EventEntry entry)
        {
            if (entry.Times.Count == 0)
            {
                throw new ArgumentException("An event needs a start and end time.");
            }
            if (entry.Times.Any(x => x.EndTime.ToUniversalTime() < x.StartTime.ToUniversalTime()))
            {
                throw new ArgumentException("An event cannot end before it starts.");
            }
        }

        /// <summary>
        /// Whether a time span overlaps the window [start, end); an event of no length counts when it
        /// starts inside the window. A missing bound does not limit.
        /// </summary>
        private static bool Overlaps(When time, DateTime? start, DateTime? end)
        {
            var from = time.StartTime.ToUniversalTime();
            var to = time.EndTime.ToUniversalTime();
            if (end.HasValue && from >= end.Value.ToUniversalTime())
            {
                return false;
            }
            if (start.HasValue)
            {
                var min = start.Value.ToUniversalTime();
                return to > min || from >= min;
            }
            return true;
        }
    }
}
