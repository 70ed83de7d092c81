/*
 * Syncs one resource's Exchange calendar with the events the Worker decides on. Run first calls
 * Setup, which builds a Service and probes the calendar folder, switching once to the admin
 * account if the user's own login fails. GetExternalEvents then reads appointments in the date
 * window, or, for sync action 4, deletes every marked appointment instead. The Worker splits those
 * events into created, updated and deleted lists, and Run applies only the marked ones back to
 * Exchange. The shared exchService and mbFolder fields carry state between these steps, so Setup
 * and GetExternalEvents must run before any Add, Update or Delete call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CalendarSync.Base;
using CalendarSync.Help;
using Independentsoft.Exchange;

namespace CalendarSync.Provider
{
    class Exchange : ProviderBase
    {
        /// <summary>
        /// Client built by GetService in Setup; every Exchange call in this class goes through it.
        /// </summary>
        Service exchService;
        /// <summary>
        /// Target calendar for new appointments, assigned in GetExternalEvents to the own or
        /// admin-delegated calendar; it stays null until that method reaches its assignment.
        /// </summary>
        StandardFolderId mbFolder = null;

        /// <summary>
        /// Returns the Exchange item id for the event, reusing the existing item when EventId still
        /// resolves and creating a new appointment otherwise.
        /// </summary>
        protected override string AddEvent(CalendarEvent calendarEvent)
        {
            Item item = null;
            if (!string.IsNullOrEmpty(calendarEvent.EventId))
            {
                // Any lookup failure, such as a deleted or foreign id, is swallowed so the item
                // stays null and a fresh appointment is created.
                try
                {
                    item = exchService.GetItem(calendarEvent.EventId);
                }
                catch
                {

                }
            }

            if (item == null)
            {
                Appointment newAppointment = new Appointment();

                ExtendedProperty extendedProperty = new ExtendedProperty
                {
                    PropertyPath = (ExtendedPropertyPath)MapiPropertyTag.PR_STORE_ENTRYID
                };

                extendedProperty.Value = calendarEvent.TaskId.ToString();

                // The base category marks the appointment as created here; DeleteFennoRelItems and
                // the IsFennoRel filter in Run rely on it.
                var categories = new List<string> { "FennoRel" };
                if (calendarEvent.IsAbsence)
                    categories.Add("FennoRel Absence");

                if (calendarEvent.IsPipeline)
                    categories.Add("FennoRel Pipeline");

                newAppointment.Subject = calendarEvent.Subject;
                newAppointment.Body = new Body(calendarEvent.Body);
                // A null start or end date becomes DateTime.MinValue here.
                newAppointment.StartTime = calendarEvent.StartDate.GetValueOrDefault();
                newAppointment.EndTime = calendarEvent.EndDate.GetValueOrDefault();
                newAppointment.Location = calendarEvent.Location;
                newAppointment.Categories = categories.ToArray();

                if (calendarEvent.IsPipeline)
                {
                    newAppointment.ReminderIsSet = true;
                    newAppointment.ReminderMinutesBeforeStart = 15;
                }

                // CreateItem only returns an id, so the item is fetched again to read the server's
                // ItemId.Id.
                ItemId createItemResponse = exchService.CreateItem(newAppointment, mbFolder);
                item = exchService.GetItem(createItemResponse);
            }

            return item.ItemId.Id;
        }

        /// <summary>
        /// Reports success only when Exchange answers with ResponseClass.Success; any exception,
        /// including a lookup of an unknown EventId, yields false so Run skips the task update.
        /// </summary>
        protected override bool DeleteEvent(CalendarEvent calendarEvent)
        {
            try
            {

                Item foundItem = exchService.GetItem(calendarEvent.EventId);
                Response response = exchService.DeleteItem(foundItem.ItemId);

                return response.ResponseClass == ResponseClass.Success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Overwrites only start, end, subject and body on the existing item; location, categories
        /// and reminders are left as they are.
        /// </summary>
        protected override bool UpdateEvent(CalendarEvent calendarEvent)
        {
            ItemId id = exchService.GetItem(calendarEvent.EventId).ItemId;
            var startTimeProperty = new Property(AppointmentPropertyPath.StartTime, calendarEvent.StartDate.GetValueOrDefault());
            var endTimeProperty = new Property(AppointmentPropertyPath.EndTime, calendarEvent.EndDate.GetValueOrDefault());
            var subjectProperty = new Property(ItemPropertyPath.Subject, calendarEvent.Subject);
            var bodyProperty = new Property(ItemPropertyPath.Body, new Body(calendarEvent.Body));

            PropertyCollection updates = new PropertyCollection();
            updates.Add(startTimeProperty);
            updates.Add(endTimeProperty);
            updates.Add(subjectProperty);
            updates.Add(bodyProperty);
            // Exceptions are rethrown, so a failed update aborts the rest of Run rather than being
            // skipped like a failed delete.
            try
            {

                id = exchService.UpdateItem(id, updates);
                return true;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Returns the appointments in the StartDate–EndDate window converted to CalendarEvent, or
        /// an empty list after a bulk delete when the sync action is 4.
        /// </summary>
        protected override List<CalendarEvent> GetExternalEvents()
        {
            List<CalendarEvent> exchItems = new List<CalendarEvent>();
            if (Ress.CalendarImportSyncAction == 4 && Ress.CalendarImportSyncAction != null)
            {
                return DeleteFennoRelItems();
            }

            exchItems = new List<CalendarEvent>();
            mbFolder = new StandardFolderId(StandardFolder.Calendar);

            // At most 1000 appointments are returned for the window; a null date becomes
            // DateTime.MinValue.
            CalendarView cView = new CalendarView(StartDate.GetValueOrDefault(), EndDate.GetValueOrDefault(), 1000);
            Logger.Debug(String.Format("Start: {0}, End: {1}, MaxReturned: {2}", cView.StartTime, cView.EndTime, cView.MaxEntriesReturned));

            if (AdminUser.IsUsed)
            {
                Logger.Debug("DomainLoginName is used to get events");
                // With the admin account, the calendar is addressed through the employee's mailbox
                // rather than the login's own.
                this.mbFolder = new StandardFolderId(StandardFolder.Calendar, new Mailbox(Ress.Emp.DomainLoginName));
            }
            try
            {
                FindItemResponse response = exchService.FindItem(mbFolder, AppointmentPropertyPath.AllPropertyPaths, cView);

                Logger.Debug(String.Format("Found {0} items, TotalItemsInView: {1}", response.Items.Count, response.TotalItemsInView));
                foreach (Appointment a in response.Items)
                {
                    var ce = a.Convert(this.Ress.RessID);
                    exchItems.Add(ce);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log("GetExternalEvents", ex);

            }
            return exchItems.ToList();
        }

        /// <summary>
        /// Collects every appointment carrying the base category, paging through the whole
        /// calendar, then deletes them in one call and returns an empty list so the Worker sees no
        /// external events.
        /// </summary>
        List<CalendarEvent> DeleteFennoRelItems()
        {
            StandardFolderId calendarFolderId = AdminUser.IsUsed ? new StandardFolderId(StandardFolder.Calendar, new Mailbox(Ress.Emp.DomainLoginName)) : new StandardFolderId(StandardFolder.Calendar);
            ItemIdCollection items = new ItemIdCollection();
            try
            {
                int offset = 0;

                while (true)
                {
                    // Pages hold 100 items; with 250 items in view the offsets go 0, 100, 200, and
                    // the loop stops when the returned offset 250 reaches TotalItemsInView.
                    IndexedPageView indexedPageView = new IndexedPageView(offset, IndexBasePoint.Beginning, 100);
                    FindItemResponse findItemResponse = exchService.FindItem(calendarFolderId, AppointmentPropertyPath.AllPropertyPaths, indexedPageView);

                    for (int i = 0; i < findItemResponse.Items.Count; i++)
                    {
                        // Non-appointment items in the calendar folder are skipped.
                        if (findItemResponse.Items[i] is Appointment)
                        {
                            Appointment appointment = findItemResponse.Items[i] as Appointment;
                            if (appointment.Categories.Contains("FennoRel"))
                                items.Add(appointment.ItemId);
                        }
                    }

                    if (findItemResponse.IndexedPagingOffset >= findItemResponse.TotalItemsInView)
                    {
                        break;
                    }

                    offset = findItemResponse.IndexedPagingOffset;
                }
            }
            catch (ServiceRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                Console.WriteLine("Error: " + ex.XmlMessage);
                throw;
            }
            catch (WebException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                throw;
            }

            // Deletion happens only after paging finishes, so item indexes do not shift while the
            // folder is being read.
            exchService.DeleteItem(items);
            Logger.Log(String.Format("Deleted {0} items from {1}", items.Count, Ress.RessNavn));
            return new List<CalendarEvent>();
        }

        /// <summary>
        /// Order matters: Setup provides exchService, and GetExternalEvents sets mbFolder, which
        /// AddEvent uses.
        /// </summary>
        public override void Run()
        {
            var time = DateTime.Now;
            Setup();
            Logger.Debug("Setup: " + (DateTime.Now - time));

            time = DateTime.Now;
            List<CalendarEvent> externalEvents = GetExternalEvents();
            Logger.Debug("GetExternalEvents: " + (DateTime.Now - time));
            Logger.Log("External Items: " + externalEvents.Count);

            Worker worker = new Worker
            {
                IgnoreCats = IgnoreCats,
                SessionId = Logger.SessionId,
                Ress = this.Ress,
                ConnectionString = ConnectionString,
                StartDate = StartDate,
                EndDate = EndDate,
                AgentId = AgentId,
                Offset = this.Offset
            };

            Todo todo = worker.HandleItems(externalEvents);
            Logger.Debug("New items: " + todo.CreatedItems.Count);
            Logger.Debug("Updated items: " + todo.UpdatedItems.Count);
            Logger.Debug("Deleted items: " + todo.DeletedItems.Count);

            // Only events marked IsFennoRel are written back; the others are left to the Worker
            // alone.
            foreach (var calendarEvent in todo.CreatedItems.Where(x => x.IsFennoRel))
            {
                string itemId = AddEvent(calendarEvent);

                // AddEvent returns the old id when the item already existed, so the log line
                // appears only for real creations.
                if (calendarEvent.EventId != itemId)
                    Logger.Log("Item created: " + (calendarEvent.Subject ?? "<Empty>"));

                calendarEvent.EventId = itemId;
                worker.UpdateTask(calendarEvent);
            }

            foreach (var calendarEvent in todo.UpdatedItems.Where(x => x.IsFennoRel))
            {
                UpdateEvent(calendarEvent);
                worker.UpdateTask(calendarEvent);
                Logger.Log("Item updated: " + (calendarEvent.Subject ?? "<Empty>"));
            }

            foreach (var calendarEvent in todo.DeletedItems.Where(x => x.IsFennoRel))
            {
                // A failed delete leaves the task unchanged, so the Worker sees the event again on
                // the next run.
                if (!DeleteEvent(calendarEvent))
                    continue;
                worker.UpdateTask(calendarEvent);
                Logger.Log("Item deleted: " + (calendarEvent.Subject ?? "<Empty>"));
            }
        }

        /// <summary>
        /// Tries at most two logins: own credentials first, then the admin account; it throws if
        /// the admin login also fails or was already in use.
        /// </summary>
        void Setup()
        {
            exchService = GetService();
            while(!ServiceWorking())
            {
                if (AdminUser.IsUsed)
                    throw new Exception("Error while trying to login with admin user");

                UseAdminUser = true;
                exchService = GetService();
            }
        }

        /// <summary>
        /// Probes the calendar folder to test the credentials; any exception counts as failure and
        /// is logged, and the elapsed time is always logged.
        /// </summary>
        bool ServiceWorking()
        {
            var time = DateTime.Now;
            try
            {
                if (AdminUser.IsUsed)
                    exchService.FindFolder(new StandardFolderId(StandardFolder.Calendar, new Mailbox(Ress.Emp.DomainLoginName)));
                else
                    exchService.FindFolder(new StandardFolderId(StandardFolder.Calendar));
                
                Logger.Log("Service is running");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, ex);
                return false;
            }
            finally
            {
                Logger.Debug("ServiceWorking: " + (DateTime.Now - time));
            }
        }

        /// <summary>
        /// Chooses credentials in three ways: the admin account when the user has no username or
        /// password but has a domain login name, the admin account when Setup forced UseAdminUser,
        /// and otherwise the user's own login. It sets AdminUser.IsUsed to match the chosen branch.
        /// </summary>
        Service GetService()
        {
            var time = DateTime.Now;
            Service exSvc;
            // The per-resource URL and version take precedence, and the admin ones are the
            // fallback; a missing URL throws even when the admin branch would use AdminUser.URL.
            string url = Ress.CalenderSyncServerURL ?? AdminUser.URL;
            RequestServerVersion version = (RequestServerVersion)(Ress.CalendarSyncServerVersion ?? AdminUser.Version);
            
            if (string.IsNullOrEmpty(url))
                throw new Exception("The server URL is not set. Either set sys 878 or for each user");

            bool useDomainLogin = (String.IsNullOrEmpty(Username) || String.IsNullOrEmpty(Password))
                && !String.IsNullOrEmpty(Ress.Emp.DomainLoginName);

            if (useDomainLogin)
            {
                if (String.IsNullOrEmpty(AdminUser.URL))
                {
                    // The failed-login counter on the resource is increased before throwing.
                    Ress.CalendarImportFailedLoginAttemptCount += 1;
                    throw new Exception("Sys variable 878 is not set");
                }
                AdminUser.IsUsed = true;
                exSvc = new Service
                {
                    Credentials = new NetworkCredential(AdminUser.Username, AdminUser.Password),
                    Url = AdminUser.URL,
                    RequestServerVersion = (RequestServerVersion)AdminUser.Version
                };
            }
            else if (UseAdminUser)
            {
                if(string.IsNullOrEmpty(Ress.Emp.DomainLoginName))
                    throw new Exception("DomainLoginName is not set");

                AdminUser.IsUsed = true;
                exSvc = new Service 
                {
                    Credentials = new NetworkCredential(AdminUser.Username, AdminUser.Password),
                    Url = AdminUser.URL,
                    RequestServerVersion = (RequestServerVersion)AdminUser.Version
                };
            }
            else
            {
                AdminUser.IsUsed = false;
                exSvc = new Service
                {
                    Credentials = new NetworkCredential(Username, Password),
                    Url = url,
                    RequestServerVersion = version
                };
            }

            Logger.Debug("GetService: " + (DateTime.Now - time));
            return exSvc;
        }
    }
}
