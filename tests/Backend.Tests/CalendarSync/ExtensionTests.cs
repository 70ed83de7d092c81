/*
 * Checks the conversion extensions between calendar imports, calendar events, stored Exchange
 * appointments and Google event entries. It also checks the string helpers for event ids, category
 * lists and password decryption. Each test builds one source object, calls Convert or a helper,
 * and compares the result field by field. The Exchange and Google tests first store the item
 * through the service and convert what the service returns, so the converted ids are the ones the
 * service assigned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CalendarSync;
using CalendarSync.Base;
using CalendarSync.Help;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Independentsoft.Exchange;
using Xunit;

namespace Backend.Tests.CalendarSync
{
    public class ExtensionTests
    {
        /// <summary>
        /// The rows show the precedence of the Do flags: DoCreate wins over DoUpdate, and DoUpdate
        /// wins over DoDelete. With all three false the action is None.
        /// </summary>
        [Theory]
        [InlineData(true, true, true, ActionType.Created)]
        [InlineData(false, true, true, ActionType.Updated)]
        [InlineData(false, false, true, ActionType.Deleted)]
        [InlineData(false, false, false, ActionType.None)]
        public void ImportBecomesEventWithOffsetAndActionFromDoFlags(bool doCreate, bool doUpdate, bool doDelete, ActionType expected)
        {
            var import = new CalendarImport
            {
                StartDate = new DateTime(2026, 3, 2, 8, 0, 0),
                EndDate = new DateTime(2026, 3, 2, 9, 0, 0),
                DoCreate = doCreate,
                DoUpdate = doUpdate,
                DoDelete = doDelete,
                IsFennoRel = true,
                IsAbsence = true,
                AbsenceId = 12
            };

            // The decimal is an hour offset added to both times: 8:00 plus 1.5 hours gives 9:30,
            // and 9:00 gives 10:30.
            CalendarEvent calendarEvent = import.Convert(1.5m);

            Assert.Equal(expected, calendarEvent.ActionType);
            Assert.Equal(new DateTime(2026, 3, 2, 9, 30, 0), calendarEvent.StartDate);
            Assert.Equal(new DateTime(2026, 3, 2, 10, 30, 0), calendarEvent.EndDate);
            Assert.True(calendarEvent.IsFennoRel);
            Assert.True(calendarEvent.IsAbsence);
            Assert.Equal(12, calendarEvent.AbsenceId);
        }

        /// <summary>
        /// Only an event not marked FennoRel turns its Updated action into DoUpdate. A FennoRel
        /// event yields no Do flag at all.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void EventBecomesImportWithOffsetAndDoFlagsOnlyForExternalEvents(bool isFennoRel, bool expectDoUpdate)
        {
            var calendarEvent = new CalendarEvent
            {
                StartDate = new DateTime(2026, 3, 2, 10, 0, 0),
                ActionType = ActionType.Updated,
                IsFennoRel = isFennoRel,
                IsPipeline = true,
                PipelineActivityId = 4
            };

            // In this direction the offset is subtracted: 10:00 minus 2 hours is 8:00, the reverse
            // of the import-to-event conversion. The event has no EndDate, so the import keeps a
            // null end.
            CalendarImport import = calendarEvent.Convert(2m);

            Assert.Equal(new DateTime(2026, 3, 2, 8, 0, 0), import.StartDate);
            Assert.Null(import.EndDate);
            Assert.Equal(expectDoUpdate, import.DoUpdate);
            Assert.False(import.DoCreate);
            Assert.False(import.DoDelete);
            Assert.True(import.IsPipelineActivity);
            Assert.Equal(4, import.PipelineActivityId);
        }

        /// <summary>
        /// Creates the appointment through an Exchange web service and reads it back, so the test
        /// converts an item that carries the ItemId the server assigned.
        /// </summary>
        private static Appointment StoreAppointment(BusyStatus busyStatus, params string[] categories)
        {
            var service = new Service("https://127.0.0.1/EWS/Exchange.asmx", new NetworkCredential("anna", "pw"));
            var appointment = new Appointment
            {
                Subject = "Review",
                Body = new Body("Agenda"),
                StartTime = new DateTime(2026, 3, 2, 8, 0, 0),
                EndTime = new DateTime(2026, 3, 2, 9, 0, 0),
                Categories = categories,
                BusyStatus = busyStatus
            };
            return (Appointment)service.GetItem(service.CreateItem(appointment));
        }

        [Fact]
        public void AppointmentBecomesEventWithFennoRelTagsFromCategories()
        {
            // The categories come back joined with semicolons and set both the FennoRel and the
            // absence flags. The integer passed to Convert becomes ResourceId.
            Appointment appointment = StoreAppointment(BusyStatus.Free, "FennoRel", "FennoRel Absence");

            CalendarEvent calendarEvent = appointment.Convert(7);

            Assert.Equal("FennoRel;FennoRel Absence", calendarEvent.Categori);
            Assert.True(calendarEvent.IsFennoRel);
            Assert.True(calendarEvent.IsAbsence);
            Assert.False(calendarEvent.IsPipeline);
            Assert.True(calendarEvent.IsTask);
            Assert.Equal(appointment.ItemId.Id, calendarEvent.EventId);
            Assert.Equal("Review", calendarEvent.Subject);
            Assert.Equal("Agenda", calendarEvent.Body);
            Assert.Equal(7, calendarEvent.ResourceId);
        }

        [Fact]
        public void TentativeAppointmentGetsPriorityAndMarkedSubject()
        {
            // A tentative appointment gets priority 3 and a TENTATIVE prefix on its subject. A
            // category without FennoRel leaves the FennoRel flag unset.
            CalendarEvent calendarEvent = StoreAppointment(BusyStatus.Tentative, "Private").Convert(7);

            Assert.Equal(3, calendarEvent.Priority);
            Assert.Equal("TENTATIVE - Review", calendarEvent.Subject);
            Assert.False(calendarEvent.IsFennoRel);
            Assert.False(calendarEvent.IsTask);
        }

        [Fact]
        public void GoogleEventBecomesOneEventPerTimeWithTaskIdAndCustomizedId()
        {
            // The account is registered before the service signs in with it. The entry then gets
            // one time span, a task id extended property, and private visibility with transparent
            // busy state.
            CalendarService.RegisterUser("ext.tests@example.com", "pw");
            var service = new CalendarService("tests");
            service.setUserCredentials("ext.tests@example.com", "pw");
            var entry = new EventEntry();
            entry.Title.Text = "Planning";
            entry.Content.Content = "Room 2";
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);
            entry.Times.Add(new When(start, start.AddHours(2)));
            entry.ExtensionElements.Add(new Google.GData.Extensions.ExtendedProperty("42", "TaskId"));
            entry.EventVisibility.Value = "http://schemas.google.com/g/2005#event.private";
            entry.EventTransparency.Value = "http://schemas.google.com/g/2005#event.transparent";
            EventEntry stored = service.Insert(new Uri("https://www.google.com/calendar/feeds/default/private/full"), entry);

            // Convert returns one event per time span of the entry, so a single When gives exactly
            // one event.
            CalendarEvent calendarEvent = Assert.Single(stored.Convert(7));

            Assert.Equal(42, calendarEvent.TaskId);
            Assert.True(calendarEvent.IsPrivate);
            Assert.True(calendarEvent.IsTask);
            Assert.Equal("Planning", calendarEvent.Subject);
            Assert.Equal("Room 2", calendarEvent.Body);
            Assert.Equal(start, calendarEvent.StartDate);
            Assert.Equal(start.AddHours(2), calendarEvent.EndDate);
            // The event id gets the UTC start appended after an underscore as a compact timestamp:
            // year, month, day, T, hour, minute, second and Z.
            Assert.Equal(stored.EventId + "_20260302T080000Z", calendarEvent.EventId);
        }

        [Fact]
        public void CustomizeEventIdAddsTheStartOnlyWhenMissing()
        {
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);

            Assert.Equal("abc_20260302T080000Z", "abc".CustomizeEventId(start));
            // An id that already ends in such a suffix is returned unchanged, even when its stamp
            // differs from the start passed in.
            Assert.Equal("abc_20250101T000000Z", "abc_20250101T000000Z".CustomizeEventId(start));
        }

        [Fact]
        public void ConvertToListSplitsOnSemicolonAndTakesNull()
        {
            // Splitting on semicolons keeps the original order. A null string gives an empty list
            // and does not throw.
            Assert.Equal(new List<string> { "Private", "Holiday" }, "Private;Holiday".ConvertToList());
            Assert.Empty(((string)null).ConvertToList());
        }

        [Fact]
        public void DecryptStringUndoesEveryLayerAndLeavesPlainTextAlone()
        {
            // The test helper encrypts the way stored passwords are encrypted, so one layer here
            // matches a stored value.
            string once = TripleDes.Encrypt("secret", "key");

            Assert.Equal("secret", once.DecryptString("key"));
            // A value encrypted twice still decrypts to the plain text, so DecryptString keeps
            // removing layers and does not stop after one.
            Assert.Equal("secret", TripleDes.Encrypt(once, "key").DecryptString("key"));
            // Text that is not base64 comes back as it was.
            Assert.Equal("not base64!", "not base64!".DecryptString("key"));
            // Well-formed base64 that is not cipher text under this key is returned unchanged as
            // well.
            Assert.Equal("QUJD", "QUJD".DecryptString("key"));
        }
    }
}
