/*
 * Synchronises tasks with Google Calendar through the GData calendar API. Run first builds the
 * authenticated service. GetExternalEvents then reads events from the FennoRel-titled calendars
 * and from calendars whose id ends with the user name, and keeps the raw entries in gmailEvents. A
 * Worker compares those events with its own data and returns items to create, update and delete.
 * Each item is pushed to Google and, on success, reported back through UpdateTask. UpdateEvent and
 * DeleteEvent search gmailEvents, so they work only after GetExternalEvents has run, while
 * AddEvent resolves target calendar feeds by title and creates any that are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Google.GData.Client;
using CalendarSync.Base;
using System.Globalization;
using CalendarSync.Help;

namespace CalendarSync.Provider
{
    class Gmail : ProviderBase
    {
        /// <summary>
        /// Set by Setup at the start of Run; every query, insert and delete goes through it.
        /// </summary>
        private CalendarService service = null;
        /// <summary>
        /// Every entry fetched by the last GetExternalEvents, canceled and skipped ones included;
        /// UpdateEvent and DeleteEvent search it, so it stays null until that method has run.
        /// </summary>
        private IEnumerable<EventEntry> gmailEvents = null;
        /// <summary>
        /// Feed URL of the configured import calendar, cached by GetFennoRelCalendarURI so later
        /// adds skip looking that calendar up again.
        /// </summary>
        private string defaultPostUri;

        /// <summary>
        /// Inserts the event into the import calendar, or into the absence or pipeline calendar
        /// when flagged, and returns the new id in the customized form the rest of the sync
        /// compares against.
        /// </summary>
        protected override string AddEvent(CalendarEvent calendarEvent)
        {
            EventEntry entry = new EventEntry();
            entry.Title.Text = calendarEvent.Subject;
            entry.Content.Content = calendarEvent.Body;

            Where eventLocation = new Where();
            eventLocation.ValueString=calendarEvent.Location;
            
            entry.Locations.Add(eventLocation);

            // StartDate and EndDate must both have values here, since .Value throws otherwise.
            When eventTimes = new When(calendarEvent.StartDate.Value, calendarEvent.EndDate.Value);
            
            entry.Times.Add(eventTimes);

            //Create custom extended property for GmailSync.TaskId
            ExtendedProperty extendedProperty = new ExtendedProperty((calendarEvent.TaskId ?? 0).ToString(), "TaskId");
            // A missing TaskId is stored as "0".
            entry.ExtensionElements.Add(extendedProperty);

            // When nothing is cached, this lookup resolves the import calendar (FennoRel if none
            // is configured) and fills defaultPostUri as a side effect, even when an absence or
            // pipeline override follows.
            Uri postUri = new Uri(defaultPostUri ?? GetFennoRelCalendarURI(service, Ress.CalendarImportCalendar));

            if (calendarEvent.IsAbsence)
                postUri = new Uri(GetFennoRelCalendarURI(service, "FennoRel Absence"));
            else if (calendarEvent.IsPipeline)
                postUri = new Uri(GetFennoRelCalendarURI(service, "FennoRel Pipeline"));

            EventEntry returnedEntry = service.Insert(postUri, entry);

            // The id is the last path segment of the returned entry's Id URI; CustomizeEventId
            // combines it with the start date, the same form UpdateEvent matches on.
            var id=returnedEntry.Id.AbsoluteUri.Substring(returnedEntry.Id.AbsoluteUri.LastIndexOf("/") + 1);
            id = Extension.CustomizeEventId(id, calendarEvent.StartDate.Value);

            //If pipeline, add reminders.
            if (calendarEvent.IsPipeline)
            {
                // The reminder is added after the insert with a second Update call, so the
                // returned id is already fixed.
                Reminder r = new Reminder();
                r.Minutes = 15;
                r.Method = Reminder.ReminderMethod.alert;
                returnedEntry.Reminders.Add(r);
                returnedEntry.Update();
            }

            return id;
        }

        /// <summary>
        /// Matches by the raw Google event id first, then retries with the part of the id before
        /// the first underscore. Returns false when no entry is found or the delete throws, which
        /// makes Run skip the task update.
        /// </summary>
        protected override bool DeleteEvent(CalendarEvent calendarEvent)
        {
            EventEntry entry = gmailEvents.FirstOrDefault(x => x.EventId == calendarEvent.EventId);

            if (entry == null)
            {
                entry = gmailEvents.FirstOrDefault(x => x.EventId == calendarEvent.EventId.Substring(0, calendarEvent.EventId.IndexOf("_")));
            }
            if (entry != null)
            {
                try
                {
                    entry.Delete();

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        protected override bool UpdateEvent(CalendarEvent calendarEvent)
        {
            try
            {
                // Each cached entry's id and first start time go through the same CustomizeEventId
                // that AddEvent used. If nothing matches, the null entry throws, and the catch
                // logs it and returns false.
                EventEntry entry = gmailEvents.FirstOrDefault(x => Extension.CustomizeEventId(x.EventId, x.Times[0].StartTime) == calendarEvent.EventId);

                entry.Title.Text = calendarEvent.Subject;
                entry.Content.Content = calendarEvent.Body;
                // Only the first time slot changes; a missing start or end date becomes
                // DateTime.MinValue through GetValueOrDefault.
                entry.Times[0].StartTime = calendarEvent.StartDate.GetValueOrDefault();
                entry.Times[0].EndTime = calendarEvent.EndDate.GetValueOrDefault();

                entry.Update();

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Collects events from the three FennoRel calendars and from any calendar whose id ends
        /// with the encoded user name, within the StartDate to EndDate window. Each event is tagged
        /// by its calendar's title, and a failure in one calendar is logged and skipped so the
        /// others still load.
        /// </summary>
        protected override List<CalendarEvent> GetExternalEvents()
        {
            List<EventEntry> entries = new List<EventEntry>();
            List<CalendarEvent> list = new List<CalendarEvent>();
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
            CalendarFeed resultFeed = service.Query(query);

            var calendars = resultFeed.Entries;
            foreach (AtomEntry calendarEntry in calendars)
            {
                // The @ is percent-encoded and lowercased to compare against the lowercased id
                // URI.
                var encodedUsername = service.Credentials.Username.Replace("@", "%40").ToLower();

                if (calendarEntry.Title.Text == "FennoRel" || calendarEntry.Title.Text == "FennoRel Absence" || calendarEntry.Title.Text == "FennoRel Pipeline"
                    || calendarEntry.Id.AbsoluteUri.ToLower().EndsWith(encodedUsername))
                {
                    try
                    {
                        // The first 55 characters of the id are dropped, and the rest is appended
                        // to the feeds base with a slash inserted if needed, plus /private/full,
                        // to form the event feed URL.
                        var calendarUri = calendarEntry.Id.AbsoluteUri.Substring(55);
                        var url = "https://www.google.com/calendar/feeds";
                        if (!calendarUri.StartsWith("/"))
                            url += "/";
                        url += calendarUri + "/private/full";

                        //Delete all FennoRel calendars
                        if (Ress.CalendarImportSyncAction == 4 && Ress.CalendarImportSyncAction.HasValue)
                        {
                            if (calendarEntry.Title.Text == "FennoRel" || calendarEntry.Title.Text == "FennoRel Absence" || calendarEntry.Title.Text == "FennoRel Pipeline")
                            {
                                CalendarQuery ownCalendarsQuery = new CalendarQuery();
                                ownCalendarsQuery.Uri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");
                                CalendarFeed ownCalendarsFeed = service.Query(ownCalendarsQuery);
                                var wbcals = ownCalendarsFeed.Entries.Where(x => x.Title.Text == "FennoRel" || x.Title.Text == "FennoRel Absence" || x.Title.Text == "FennoRel Pipeline");

                                foreach (CalendarEntry calEntry in wbcals)
                                    calEntry.Delete();
                                continue;
                            }
                        }

                        EventQuery eventQuery = new EventQuery();

                        if (string.IsNullOrEmpty(url))
                        {
                            return null;
                        }

                        eventQuery.Uri = new Uri(url);
                        // int.MaxValue requests every event in one feed rather than a paged
                        // subset.
                        eventQuery.NumberToRetrieve = int.MaxValue;
                        if (StartDate.HasValue) eventQuery.StartTime = StartDate.Value.Date;
                        // The window covers whole days: the start is cut back to midnight, and an
                        // EndDate at 14:30 gives an end time of 23:59:59 on that day.
                        if (EndDate.HasValue) eventQuery.EndTime = EndDate.Value.Date.AddDays(1).AddSeconds(-1);

                        EventFeed eventFeed = service.Query(eventQuery);

                        int foundEvents = 0;

                        foreach (EventEntry item in eventFeed.Entries.Cast<EventEntry>().ToList())
                        {
                            if (item.Status.Value == "http://schemas.google.com/g/2005#event.canceled")
                                continue;

                            // Ids whose last underscore-separated part parses as a
                            // yyyyMMddTHHmmssZ timestamp are skipped, so only ids without such a
                            // suffix are converted.
                            var itemArray = item.EventId.Split('_');
                            DateTime outputTime = DateTime.Now;
                            if (DateTime.TryParseExact(itemArray[itemArray.Count() - 1], "yyyyMMddTHHmmssZ", null, DateTimeStyles.None, out outputTime))
                                continue;

                            // Convert returns a sequence, which is tagged and added one event at a
                            // time.
                            var items = Extension.Convert(item, Ress.RessID);

                            foreach (CalendarEvent ce in items)
                            {
                                ce.IsFennoRel = calendarEntry.Title.Text == "FennoRel" || calendarEntry.Title.Text == "FennoRel Absence" || calendarEntry.Title.Text == "FennoRel Pipeline";
                                ce.IsAbsence = calendarEntry.Title.Text == "FennoRel Absence";
                                ce.IsPipeline = calendarEntry.Title.Text == "FennoRel Pipeline";
                                // The first occurrence of an EventId wins; later duplicates from
                                // other calendars are neither added nor counted.
                                if (!list.Any(x => x.EventId == ce.EventId))
                                {
                                    list.Add(ce);
                                    ++foundEvents;
                                }
                            }
                        }
                        Logger.Debug(string.Format("Found {0} in '{1}'", foundEvents, calendarEntry.Title.Text));
                        // The raw entries are kept, canceled and skipped ones included, for the
                        // later update and delete lookups.
                        entries.AddRange(eventFeed.Entries.Cast<EventEntry>().ToList());
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("GMail: GetExternalEvents", ex);
                        continue;
                    }
                }
            }

            gmailEvents = entries.AsQueryable<EventEntry>();

            return list;
        }

        /// <summary>
        /// Order matters: Setup must run before any service call, and GetExternalEvents must fill
        /// gmailEvents before the update and delete passes.
        /// </summary>
        public override void Run()
        {
            Setup();
            var start = DateTime.Now;

            List<CalendarEvent> externalEvents = GetExternalEvents();
            Logger.Debug("GetExternalEvents: " + (DateTime.Now - start).ToString());

            Logger.Debug("External items: " + externalEvents.Count);
            Logger.Log("External items: " + externalEvents.Count);

            var worker = new Worker()
            {
                IgnoreCats = IgnoreCats,
                SessionId = Logger.SessionId,
                Ress = Ress,
                ConnectionString = ConnectionString,
                StartDate = StartDate,
                EndDate = EndDate,
                AgentId = AgentId,
                Offset = Offset
            };

            // The diff splits the external events into items to create, update and delete on the
            // Google side.
            var diff = worker.HandleItems(externalEvents);

            foreach (var createdItem in diff.CreatedItems)
            {
                var eventId = AddEvent(createdItem);
                // A created item is logged only when its previous EventId differs from the new
                // one; the new id is then stored and written back through the worker.
                if (createdItem.EventId != eventId)
                {
                    Logger.Log("Item created: " + (createdItem.Subject ?? "<Empty>"));
                }
                createdItem.EventId = eventId;
                worker.UpdateTask(createdItem);
            }
            foreach (var updatedItem in diff.UpdatedItems)
            {
                // Failed updates and deletes leave the worker's task untouched.
                if (!UpdateEvent(updatedItem))
                    continue;
                worker.UpdateTask(updatedItem);
                Logger.Log("Item updated: " + (updatedItem.Subject ?? "<Empty>"));
            }
            foreach (var deletedItem in diff.DeletedItems)
            {
                if (!DeleteEvent(deletedItem))
                    continue;
                worker.UpdateTask(deletedItem);
                Logger.Log("Item deleted: " + (deletedItem.Subject ?? "<Empty>"));
            }
        }

        private void Setup()
        {
            //Create service
            service = GetService("", Username, Password);
        }

        private CalendarService GetService(string applicationName, string username, string password)
        {
            var _service = new CalendarService(applicationName);
            _service.setUserCredentials(username, password);
            return _service;
        }

        /// <summary>
        /// Builds the private full event feed URL of the calendar with the given title, defaulting
        /// to FennoRel for an empty title. A missing calendar is created and the lookup repeated.
        /// When the title equals the configured import calendar, the URL is also cached in
        /// defaultPostUri.
        /// </summary>
        private string GetFennoRelCalendarURI(CalendarService service, string calendar)
        {
            var retval = string.Empty;

            if (string.IsNullOrEmpty(calendar))
                calendar = "FennoRel";

            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
            CalendarFeed resultFeed = service.Query(query);

            var calendarEntry = resultFeed.Entries.FirstOrDefault(x => x.Title.Text == calendar);
            if (calendarEntry != null)
            {
                var calendarUri = calendarEntry.Id.AbsoluteUri.Substring(55);
                retval = "https://www.google.com/calendar/feeds";
                if (!calendarUri.StartsWith("/"))
                    retval += "/";
                retval += calendarUri + "/private/full";
            }
            else
            {
                CreateCalendar(service, calendar);
                return GetFennoRelCalendarURI(service, calendar);
            }

            if (calendar == (string.IsNullOrEmpty(Ress.CalendarImportCalendar) ? "FennoRel" : Ress.CalendarImportCalendar))
                defaultPostUri = retval;

            return retval;
        }

        /// <summary>
        /// Creates an owned calendar with the given title and a fixed summary, colour and location;
        /// GetFennoRelCalendarURI queries again afterwards to find its URL.
        /// </summary>
        private void CreateCalendar(CalendarService service, string cal)
        {
            CalendarEntry newCalendar = new CalendarEntry();
            newCalendar.Title.Text = cal;
            newCalendar.Summary.Text =
                "This calendar contains the tasks created through FennoRel";
            newCalendar.Hidden = false;
            newCalendar.Color = "#2952A3";

            Where eventLocation = new Where("", "", "Denmark");
            newCalendar.Location = eventLocation;

            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");
            service.Insert(postUri, newCalendar);
        }
    }
}
