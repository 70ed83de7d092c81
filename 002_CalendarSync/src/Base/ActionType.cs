/*
 * Defines the kinds of change a synced calendar event can carry.
 */
namespace CalendarSync.Base
{
    public enum ActionType
    {
        None,
        Created,
        Updated,
        Deleted
    }
}
