/*
 * Plain data holder for one appointment passed between the sync code and calendar providers; every
 * property is an auto-property with no checks, so nullable dates and ids stay null until a caller
 * sets them.
 */
using System;
using System.Collections.Generic;

namespace CalendarSync.Base
{
    public class CalendarEvent
    {
        public string EventId { get; set; }
        public int? RecordId { get; set; }
        public int? ResourceId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsPrivate { get; set; }
        /// <summary>
        /// Starts out null, not empty, so code that adds attendees must create the list first.
        /// </summary>
        public List<string> Attendee { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string Categori { get; set; }
        /// <summary>
        /// Non-nullable, so an event built without setting it carries 0, just as the bool flags
        /// carry false.
        /// </summary>
        public int Priority { get; set; }
        public int? Type { get; set; }
        public string Location { get; set; }
        public bool AllDayEvent { get; set; }
        public bool IsTask { get; set; }
        public bool IsRepeating { get; set; }
        public int? TaskId { get; set; }
        public ActionType ActionType { get; set; }
        public bool IsFennoRel { get; set; }
        public bool IsFree { get; set; }
        public bool IsAbsence { get; set; }
        public int? AbsenceId { get; set; }
        public bool IsPipeline { get; set; }
        public int? PipelineActivityId { get; set; }
    }
}
