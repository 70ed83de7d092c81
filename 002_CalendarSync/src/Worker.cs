using System;
using System.Collections.Generic;
using System.Linq;
using CalendarSync.Base;
using CalendarSync.Help;

namespace CalendarSync
{
    /// <summary>
    /// Takes ConnectionString, Ress, Offset, IgnoreCats, AgentId and Logger from Setup.
    /// </summary>
    internal class Worker : Setup
    {
        /// <summary>
        /// Passed with the resource and agent ids to the CalendarImportSync procedure.
        /// </summary>
        public string SessionId;

        /// <summary>
        /// Returns the work for the external calendar. Only the paths that break out of the switch,
        /// actions 1 and 2, reach the cleanup and read at the end. Every other action returns
        /// early.
        /// </summary>
        internal Todo HandleItems(List<CalendarEvent> items)
        {
            using (FennoRelDataContext context = new FennoRelDataContext(ConnectionString))
            {
                // Actions 4, 5 and 6 set the action back to 0, so a following call takes the no-op
                // path.
                switch (Ress.CalendarImportSyncAction)
                {
                    // Does nothing and returns empty lists.
                    case 0:
                        return EmptyTodo();
                    // Replaces the resource's rows with the given items and lets the procedure
                    // compute the actions before they are read back.
                    case 1:
                        CleanData();
                        InsertItems(items);
                        RunSp();
                        break;
                    case 2:
                        CleanData();
                        InsertItems(items);
                        RunSp();
                        break;
                    case 3:
                        CleanData();
                        InsertItems(items);
                        RunSp();
                        return EmptyTodo();
                    // Puts every FennoRel-owned item into DeletedItems without touching the
                    // database. Other items are dropped.
                    case 4:
                        Todo todo = new Todo
                                        {
                                            DeletedItems = new List<CalendarEvent>(),
                                            CreatedItems = new List<CalendarEvent>(),
                                            UpdatedItems = new List<CalendarEvent>(),
                                            NoneItems = new List<CalendarEvent>()
                                        };
                        todo.DeletedItems.AddRange(items.Where(x => x.IsFennoRel));
                        Ress.CalendarImportSyncAction = 0;
                        return todo;
                    // Clears the resource's rows and runs the procedure with nothing inserted.
                    case 5:
                        CleanData();
                        RunSp();
                        Ress.CalendarImportSyncAction = 0;
                        return EmptyTodo();
                    // Returns one created event for today from 12:00 to 13:00 local time.
                    case 6: //test fennorel > external
                        Ress.CalendarImportSyncAction = 0;
                        List<CalendarEvent> created = new List<CalendarEvent>();
                        created.Add(new CalendarEvent
                        {
                            ActionType = ActionType.Created,
                            Body = "This is a test appointment created by the agent",
                            Subject = "WB: Test appointment",
                            StartDate = DateTime.Now.Date.AddHours(12),
                            EndDate = DateTime.Now.Date.AddHours(13),
                            ResourceId = Ress.RessID,
                            IsFennoRel = true
                        });
                        return new Todo() { CreatedItems = created, DeletedItems = new List<CalendarEvent>(), UpdatedItems = new List<CalendarEvent>() };
                }
            }

            // The procedure has read the imported rows by this point, so removing them leaves only
            // FennoRel's own rows for GetItems.
            CleanImportedData();

            return GetItems();
        }

        /// <summary>
        /// Skips items whose Categori is in IgnoreCats and converts each remaining item with
        /// Offset. All inserts go in one SubmitChanges batch.
        /// </summary>
        private void InsertItems(List<CalendarEvent> items)
        {
            using (FennoRelDataContext context = new FennoRelDataContext(ConnectionString))
            {
                foreach (var item in items.Where(x => !IgnoreCats.Contains(x.Categori)))
                {
                    context.CalendarImports.InsertOnSubmit(item.Convert(Offset));
                }
                context.SubmitChanges();
            }
        }

        /// <summary>
        /// Removes every row of the resource, FennoRel-owned or imported, so the insert that
        /// follows starts from an empty set.
        /// </summary>
        private void CleanData()
        {
            using (FennoRelDataContext context = new FennoRelDataContext(ConnectionString))
            {
                var active = context.CalendarImports.Where(x => x.ResourceId == Ress.RessID);
                context.CalendarImports.DeleteAllOnSubmit(active);
                context.SubmitChanges();
            }
        }

        /// <summary>
        /// Removes the resource's imported external rows once the stored procedure has read them,
        /// so that only FennoRel's own rows, the work for the external calendar, are left.
        /// </summary>
        private void CleanImportedData()
        {
            using (FennoRelDataContext context = new FennoRelDataContext(ConnectionString))
            {
                var imported = context.CalendarImports.Where(x => x.ResourceId == Ress.RessID && !x.IsFennoRel);
                context.CalendarImports.DeleteAllOnSubmit(imported);
                context.SubmitChanges();
            }
        }

        /// <summary>
        /// Logs the elapsed time. Any failure is rethrown as a plain Exception whose message starts
        /// with the procedure name.
        /// </summary>
        private void RunSp()
        {
            using (FennoRelDataContext context = new FennoRelDataContext(ConnectionString))
            {
                Logger.Log("Running 'CalendarImportSync'", null);
                try
                {
                    DateTime start = DateTime.Now;
                    context.CalendarImportSync(Ress.RessID, AgentId, SessionId);
                    Logger.Log("Completed in " + (DateTime.Now - start), null);
                }
                catch (Exception e)
                {
                    throw new Exception("CalendarImportSync: " + e.Message);
                }
            }
        }

        /// <summary>
        /// NoneItems is left null here.
        /// </summary>
        private Todo EmptyTodo()
        {
            return new Todo { CreatedItems = new List<CalendarEvent>(), UpdatedItems = new List<CalendarEvent>(), DeletedItems = new List<CalendarEvent>() };
        }

        /// <summary>
        /// Converts each remaining row of the resource with Offset and splits the rows into four
        /// lists by ActionType.
        /// </summary>
        private Todo GetItems()
        {
            List<CalendarEvent> items = new List<CalendarEvent>();

            using (FennoRelDataContext context = new FennoRelDataContext(ConnectionString))
            {
                var list = context.CalendarImports;

                foreach (var item in list.Where(x => x.ResourceId == Ress.RessID))
                {
                    items.Add(item.Convert(Offset));
                }
            }

            Todo todo = new Todo
                            {
                                CreatedItems = items.Where(x => x.ActionType == ActionType.Created).ToList(),
                                UpdatedItems = items.Where(x => x.ActionType == ActionType.Updated).ToList(),
                                DeletedItems = items.Where(x => x.ActionType == ActionType.Deleted).ToList(),
                                NoneItems = items.Where(x => x.ActionType == ActionType.None).ToList()
                            };

            // The logged counts include only FennoRel-owned items, the ones going outward.
            Logger.Log(string.Format("FennoRel -> External: Created: {0}, Updated: {1}, Deleted: {2}", todo.CreatedItems.Count(x => x.IsFennoRel), todo.UpdatedItems.Count(x => x.IsFennoRel), todo.DeletedItems.Count(x => x.IsFennoRel)), null);

            return todo;
        }

        /// <summary>
        /// Writes back the result of handling one event. It finds the import row by RecordId and
        /// any task, absence or activity link matching the event's id and EventId, then clears
        /// flags, adds links or deletes rows according to ActionType.
        /// </summary>
        internal void UpdateTask(CalendarEvent item)
        {
            using (FennoRelDataContext context = new FennoRelDataContext(ConnectionString))
            {
                var calendar = context.CalendarImports.FirstOrDefault(x => x.RecordId == item.RecordId);
                var taskExternalLink = context.TaskExternalLinks.FirstOrDefault(x => x.TaskId == item.TaskId && x.EventId == item.EventId);
                var absenceExternalLink = context.AbsenceExternalLinks.FirstOrDefault(x => x.RessFerieId == item.AbsenceId && x.EventId == item.EventId);
                var resourceExternalLink = context.ResourceActivityExternalLinks.FirstOrDefault(x => x.RessourceActivityId == item.PipelineActivityId && x.EventId == item.EventId);

                // The links are looked up first, but nothing is saved when no import row matches.
                if (calendar == null)
                    return;

                // Matches a booking that starts at the row's start and ends at its end. For
                // example, DayDate 09:00 with HrsUsed 1.5 gives 09:00 + 90 minutes = 10:30, which
                // must equal EndDate.
                var capUsed = context.CapUseds.FirstOrDefault(x => x.ResId == Ress.RessID && x.DayDate == calendar.StartDate &&
                                                                   x.DayDate.Value.AddMinutes((double)x.HrsUsed * 60) == calendar.EndDate &&
                                                                   x.TaskRe.TaskId == calendar.TaskId);
                int? capUsedRecId = null;
                if (capUsed != null)
                {
                    capUsedRecId = capUsed.RecId;
                }

                // Stored for every action type, including None, before the switch.
                calendar.EventId = item.EventId;

                switch (item.ActionType)
                {
                    // Clears DoCreate and adds each link that does not exist yet and whose source
                    // id is set. An item can create up to three links.
                    case ActionType.Created:
                        calendar.DoCreate = false;
                        calendar.EventId = item.EventId;

                        if (taskExternalLink == null && item.TaskId != null)
                        {
                            taskExternalLink = new TaskExternalLink
                                                   {
                                                        EventId = item.EventId,
                                                        TaskId = item.TaskId.GetValueOrDefault(),
                                                        ResourceId = Ress.RessID,
                                                        CapUsedRecId = capUsedRecId
                                                   };

                            context.TaskExternalLinks.InsertOnSubmit(taskExternalLink);
                        }

                        if (absenceExternalLink == null && item.AbsenceId != null)
                        {
                            // DayDate is taken from StartDate, which must have a value on this
                            // path.
                            absenceExternalLink = new AbsenceExternalLink
                                                      {
                                                          EventId = item.EventId,
                                                          RessFerieId = item.AbsenceId.GetValueOrDefault(),
                                                          ResourceId = Ress.RessID,
                                                          DayDate = item.StartDate.Value.Date
                                                      };
                            context.AbsenceExternalLinks.InsertOnSubmit(absenceExternalLink);
                        }

                        if (resourceExternalLink == null && item.PipelineActivityId != null)
                        {
                            resourceExternalLink = new ResourceActivityExternalLink
                                                       {
                                                           EventId = item.EventId,
                                                           RessourceActivityId = item.PipelineActivityId.GetValueOrDefault(),
                                                           ResourceId = Ress.RessID
                                                       };
                            context.ResourceActivityExternalLinks.InsertOnSubmit(resourceExternalLink);
                        }

                        break;
                    // Clears DoUpdate only. The links are left as they are.
                    case ActionType.Updated:
                        calendar.DoUpdate = false;
                        break;
                    // Removes the import row and whichever of the three links were found.
                    case ActionType.Deleted:
                        context.CalendarImports.DeleteOnSubmit(calendar);
                        if (taskExternalLink != null)
                        {
                            context.TaskExternalLinks.DeleteOnSubmit(taskExternalLink);
                        }

                        if (absenceExternalLink != null)
                        {
                            context.AbsenceExternalLinks.DeleteOnSubmit(absenceExternalLink);
                        }

                        if (resourceExternalLink != null)
                        {
                            context.ResourceActivityExternalLinks.DeleteOnSubmit(resourceExternalLink);
                        }

                        break;
                    case ActionType.None:
                        break;
                }

                // All changes for this event are saved in one submit.
                context.SubmitChanges();
            }
        }
    }

    /// <summary>
    /// Events grouped by ActionType, as built by GetItems.
    /// </summary>
    public class Todo
    {
        public List<CalendarEvent> CreatedItems { get; set; }
        public List<CalendarEvent> UpdatedItems { get; set; }
        public List<CalendarEvent> DeletedItems { get; set; }
        public List<CalendarEvent> NoneItems { get; set; }
    }

    /// <summary>
    /// Provider kinds with fixed numeric values 1 and 2.
    /// </summary>
    internal enum ProviderType
    {
        GmailProvider = 1,
        ExhangeProvider = 2
    }
}
