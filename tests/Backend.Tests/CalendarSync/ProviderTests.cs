/*
 * Drives the Gmail and Exchange providers through their non-public methods by reflection and
 * checks the effect on the remote calendars. The Gmail test calls Setup and then AddEvent twice,
 * then reads each named calendar back to see where each event landed. The Exchange test puts an
 * admin service into a private field and checks which appointments of the employee mailbox survive
 * GetExternalEvents.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using CalendarSync;
using CalendarSync.Base;
using CalendarSync.Help;
using CalendarSync.Provider;
using Google.GData.Calendar;
using Independentsoft.Exchange;
using Xunit;

namespace Backend.Tests.CalendarSync
{
    public class ProviderTests
    {
        /// <summary>
        /// Finds a non-public instance method by name and calls it. Exceptions thrown by that
        /// method arrive wrapped in TargetInvocationException, which the Exchange test relies on.
        /// </summary>
        private static object Invoke(object provider, string method, params object[] args)
        {
            return provider.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(provider, args);
        }

        [Fact]
        public void GmailPutsATaskCreatedAfterAnAbsenceIntoTheFennoRelCalendar()
        {
            CalendarService.RegisterUser("provider.tests@example.com", "pw");
            var gmail = new Gmail
            {
                Ress = new Ress { RessID = 7, CalendarImportUser = "provider.tests@example.com", CalendarImportPassword = TripleDes.Encrypt("pw", "ENCRYPTION_KEY_PLACEHOLDER") }
            };
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);

            Invoke(gmail, "Setup");
            // The absence goes to the FennoRel Absence calendar. The task added after it, with the
            // same start, goes to the FennoRel calendar.
            Invoke(gmail, "AddEvent", new CalendarEvent { Subject = "Holiday", StartDate = start, EndDate = start.AddHours(8), IsAbsence = true, IsFennoRel = true });
            Invoke(gmail, "AddEvent", new CalendarEvent { Subject = "Review", StartDate = start, EndDate = start.AddHours(1), TaskId = 3, IsFennoRel = true });

            var service = new CalendarService("tests");
            service.setUserCredentials("provider.tests@example.com", "pw");
            AssertEventTitles(service, "FennoRel", new[] { "Review" });
            AssertEventTitles(service, "FennoRel Absence", new[] { "Holiday" });
        }

        /// <summary>
        /// Looks up the calendar by title in the all-calendars feed, then rewrites that calendar's
        /// id into the address of its private full event feed.
        /// </summary>
        private static void AssertEventTitles(CalendarService service, string calendar, string[] expected)
        {
            var calendars = service.Query(new CalendarQuery { Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full") });
            string feed = calendars.Entries.Single(x => x.Title.Text == calendar).Id.AbsoluteUri.Replace("default/calendars/", "") + "/private/full";

            // Comparing the sequences also checks the order and that no other events are present.
            Assert.Equal(expected, service.Query(new EventQuery { Uri = new Uri(feed) }).Entries.Select(x => x.Title.Text));
        }

        [Fact]
        public void ExchangeDeletesTheFennoRelItemsOfTheEmployeesMailboxWhenTheAdminIsUsed()
        {
            const string url = "https://exchange.example/EWS/Provider.asmx";
            var employee = new Service(url, new NetworkCredential("bo", "pw"));
            var start = new DateTime(2026, 3, 2, 8, 0, 0);
            ItemId fennoRel = employee.CreateItem(new Appointment { Subject = "Task", StartTime = start, EndTime = start.AddHours(1), Categories = new[] { "FennoRel" } });
            ItemId own = employee.CreateItem(new Appointment { Subject = "Lunch", StartTime = start, EndTime = start.AddHours(1), Categories = new string[0] });
            var ress = new Ress { RessID = 8, CalendarImportSyncAction = 4, Emp = new Emp { DomainLoginName = "bo" } };
            // With the admin in use, the provider works on the mailbox named by the employee's
            // DomainLoginName and not on the admin's own mailbox.
            var exchange = new Exchange { Ress = ress, AdminUser = new AdminUser { IsUsed = true, Username = "admin", Password = "pw", URL = url } };
            // The private service field is set directly, so GetExternalEvents runs with the admin
            // credentials without a Setup call.
            typeof(Exchange).GetField("exchService", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(exchange, new Service(url, new NetworkCredential("admin", "pw")));
            Logger.Ress = ress;
            Logger.ConnectionString = null;

            // The deletion is then logged to the database, which has no connection string here.
            var error = Assert.Throws<TargetInvocationException>(() => Invoke(exchange, "GetExternalEvents"));
            Assert.IsType<ArgumentNullException>(error.InnerException);

            // The FennoRel-tagged item is gone, so the deletion ran before the logging failed. The
            // item without categories is kept.
            Assert.Throws<ServiceRequestException>(() => employee.GetItem(fennoRel));
            Assert.Equal("Lunch", employee.GetItem(own).Subject);
        }
    }
}
