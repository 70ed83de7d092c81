/*
 * Contract for calendar providers: a subclass inherits all Setup settings and supplies adding,
 * deleting, updating and fetching of external events, plus a public Run.
 */
using System.Collections.Generic;
using CalendarSync.Base;

namespace CalendarSync.Base
{
    public abstract class ProviderBase : Setup
    {
        protected abstract string AddEvent(CalendarEvent calendarEvent);

        protected abstract bool DeleteEvent(CalendarEvent calendarEvent);

        protected abstract bool UpdateEvent(CalendarEvent calendarEvent);

        protected abstract List<CalendarEvent> GetExternalEvents();

        public abstract void Run();
    }
}
