/*
 * Stand-in for the Google Data (GData) Calendar client library and the Google Calendar server behind
 * it. The "server" keeps each user's calendars and events in memory (see CalendarServer in
 * Calendar.cs). This file holds the general Atom pieces: the entry base class, its title/id/content
 * parts, the credentials and the exception thrown when a user name or password is rejected.
 */
using System;

namespace Google.GData.Client
{
    /// <summary>
    /// Thrown by every server call when the user is unknown or the password does not match.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// User name and password given to a service with setUserCredentials.
    /// </summary>
    public class GDataCredentials
    {
        internal GDataCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; private set; }

        internal string Password { get; private set; }
    }

    /// <summary>
    /// A plain text element of an entry (title, summary).
    /// </summary>
    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// The content element of an entry.
    /// </summary>
    public class AtomContent
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// The id of an entry: the absolute URI the server gave it when it was stored.
    /// </summary>
    public class AtomId
    {
        internal AtomId(string absoluteUri)
        {
            AbsoluteUri = absoluteUri;
        }

        public string AbsoluteUri { get; private set; }
    }

    /// <summary>
    /// Base of calendar and event entries. Id is null until the server has stored the entry.
    /// </summary>
    public abstract class AtomEntry
    {
        protected AtomEntry()
        {
            Title = new AtomTextConstruct();
        }

        public AtomTextConstruct Title { get; private set; }

        public AtomId Id { get; internal set; }
    }
}
