using System;
using System.Collections.Generic;
using System.Linq;
using CalendarSync;
using CalendarSync.Base;
using Xunit;

namespace Backend.Tests.CalendarSync
{
    public class FacadeAndWorkerTests
    {
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=wbMaster;Integrated Security=True";

        /// <summary>
        /// Weeks are turned into days from today: -2 weeks is 14 days back and 3 weeks is 21 days
        /// ahead. An unparsable or empty value gives a zero offset.
        /// </summary>
        [Theory]
        [InlineData("-2", "3", -14, 21)]
        [InlineData("x", "", 0, 0)]
        public void FacadeTakesItsWindowFromTheWeekParameters(string startWeek, string endWeek, int startDays, int endDays)
        {
            var parameters = new Dictionary<int, string>
            {
                { (int)CalendarParameter.CalendarStartWeek, startWeek },
                { (int)CalendarParameter.CalendarEndWeek, endWeek }
            };

            var facade = new Facade(ConnectionString, parameters, 1);

            Assert.Equal(DateTime.Now.Date.AddDays(startDays), facade.StartDate);
            Assert.Equal(DateTime.Now.Date.AddDays(endDays), facade.EndDate);
        }

        private static Worker CreateWorker(int syncAction)
        {
            return new Worker
            {
                ConnectionString = ConnectionString,
                Ress = new Ress { RessID = 7, CalendarImportSyncAction = syncAction }
            };
        }

        [Fact]
        public void SyncActionZeroGivesNothingToDo()
        {
            Todo todo = CreateWorker(0).HandleItems(new List<CalendarEvent> { new CalendarEvent { IsFennoRel = true } });

            Assert.Empty(todo.CreatedItems);
            Assert.Empty(todo.UpdatedItems);
            Assert.Empty(todo.DeletedItems);
        }

        [Fact]
        public void SyncActionFourDeletesOnlyFennoRelItemsAndStops()
        {
            // Action 4 puts only the FennoRel event into DeletedItems and leaves the external one
            // alone. It then resets the action to zero so the deletion runs once.
            Worker worker = CreateWorker(4);
            var fennoRel = new CalendarEvent { EventId = "a", IsFennoRel = true };
            var external = new CalendarEvent { EventId = "b" };

            Todo todo = worker.HandleItems(new List<CalendarEvent> { fennoRel, external });

            Assert.Same(fennoRel, Assert.Single(todo.DeletedItems));
            Assert.Empty(todo.CreatedItems);
            Assert.Equal(0, worker.Ress.CalendarImportSyncAction);
        }

        [Fact]
        public void SyncActionSixCreatesOneTestAppointmentAndStops()
        {
            Worker worker = CreateWorker(6);

            // Action 6 works from an empty input list. It adds one FennoRel event owned by
            // resource 7, starting today at noon and lasting one hour, then resets the action.
            Todo todo = worker.HandleItems(new List<CalendarEvent>());

            CalendarEvent created = Assert.Single(todo.CreatedItems);
            Assert.True(created.IsFennoRel);
            Assert.Equal(ActionType.Created, created.ActionType);
            Assert.Equal(7, created.ResourceId);
            Assert.Equal(DateTime.Now.Date.AddHours(12), created.StartDate);
            Assert.Equal(TimeSpan.FromHours(1), created.EndDate - created.StartDate);
            Assert.Equal(0, worker.Ress.CalendarImportSyncAction);
        }

        [Fact]
        public void SetupCopiesTheResourcesCredentialsAndDecryptsThePassword()
        {
            var setup = new Setup();
            setup.Ress = new Ress
            {
                CalendarImportUser = "anna",
                CalendarImportPassword = TripleDes.Encrypt("secret", "ENCRYPTION_KEY_PLACEHOLDER"),
                CalenderSyncServerURL = "https://mail.example/EWS/Exchange.asmx",
                CalendarSyncServerVersion = 2
            };

            // Ress is cleared after assignment and the values can still be read, which shows that
            // the setter copies them when assigned rather than reading the resource later. The
            // password comes out already decrypted.
            setup.Ress = null;

            Assert.Equal("anna", setup.Username);
            Assert.Equal("secret", setup.Password);
            Assert.Equal("https://mail.example/EWS/Exchange.asmx", setup.ServerAddress);
            Assert.Equal(2, setup.ServerVersion);
        }
    }
}
