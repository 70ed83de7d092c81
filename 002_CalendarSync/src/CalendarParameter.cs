namespace CalendarSync
{
    /// <summary>
    /// Keys of the parameter dictionary that the agent hands to Facade: the first and last week
    /// of the sync window, counted in weeks from today.
    /// </summary>
    public enum CalendarParameter
    {
        CalendarStartWeek,
        CalendarEndWeek
    }
}
