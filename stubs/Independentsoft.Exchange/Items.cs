/*
 * Stand-in for the Independentsoft.Exchange client library (Exchange Web Services) and the Exchange
 * server behind it; the "server" keeps each mailbox's items in memory (see ExchangeServer in
 * Service.cs). This file holds the items (appointments, contacts and distribution lists), their ids
 * and the folder ids.
 */
using System;
using System.Collections.Generic;

namespace Independentsoft.Exchange
{
    public enum StandardFolder
    {
        Calendar,
        Contacts
    }

    public enum BusyStatus
    {
        Busy,
        Free,
        Tentative
    }

    public enum FileAsMapping
    {
        FirstCommaLastFileAs
    }

    /// <summary>
    /// The mailbox a folder belongs to, when it is not the signed-in user's own mailbox.
    /// </summary>
    public class Mailbox
    {
        public Mailbox(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        internal string EmailAddress { get; private set; }
    }

    public class StandardFolderId
    {
        public StandardFolderId(StandardFolder id)
            : this(id, null)
        {
        }

        public StandardFolderId(StandardFolder id, Mailbox mailbox)
        {
            Id = id;
            Mailbox = mailbox;
        }

        public StandardFolder Id { get; private set; }

        internal Mailbox Mailbox { get; private set; }
    }

    /// <summary>
    /// The server's id of an item; assigned when the item is created.
    /// </summary>
    public class ItemId
    {
        internal ItemId(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public class ItemIdCollection : List<ItemId>
    {
    }

    public class Body
    {
        public Body(string text)
        {
            Text = text;
        }

        internal string Text { get; private set; }
    }

    public abstract class Item
    {
        protected Item()
        {
            Categories = new string[0];
            ExtendedProperties = new ExtendedPropertyCollection();
        }

        /// <summary>
        /// Null until the item comes back from the server.
        /// </summary>
        public ItemId ItemId { get; internal set; }

        public string Subject { get; set; }

        public Body Body { get; set; }

        public string BodyPlainText
        {
            get { return Body == null ? null : Body.Text; }
        }

        public string[] Categories { get; set; }

        /// <summary>
        /// Set by the server when the item is created or updated.
        /// </summary>
        public DateTime LastModifiedTime { get; internal set; }

        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        /// <summary>
        /// A copy that shares nothing changeable with this item, so the server's copy and the
        /// caller's copy can be changed independently.
        /// </summary>
        internal Item Clone()
        {
            Item copy = (Item)MemberwiseClone();
            copy.Categories = Categories == null ? new string[0] : (string[])Categories.Clone();
            copy.ExtendedProperties = new ExtendedPropertyCollection();
            foreach (ExtendedProperty property in ExtendedProperties)
            {
                copy.ExtendedProperties.Add(property == null ? null : new ExtendedProperty { PropertyPath = property.PropertyPath, Value = property.Value });
            }
            return copy;
        }
    }

    public class ItemCollection : List<Item>
    {
    }

    public class Appointment : Item
    {
        public Appointment()
        {
            BusyStatus = BusyStatus.Busy;
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Location { get; set; }

        public bool ReminderIsSet { get; set; }

        public int ReminderMinutesBeforeStart { get; set; }

        public bool IsPrivate { get; set; }

        public bool IsAllDayEvent { get; set; }

        public BusyStatus BusyStatus { get; set; }
    }

    public class Contact : Item
    {
        public string DisplayName { get; set; }

        public string GivenName { get; set; }

        public string JobTitle { get; set; }

        public FileAsMapping FileAsMapping { get; set; }

        public string CompanyName { get; set; }

        public string Email1Address { get; set; }

        public string Email1DisplayName { get; set; }

        public string Email1Type { get; set; }

        public string HomePhone { get; set; }

        public string HomePhone2 { get; set; }

        public string MobilePhone { get; set; }

        public string BusinessPhone { get; set; }

        public string BusinessAddressStreet { get; set; }

        public string BusinessAddressPostalCode { get; set; }

        public string BusinessAddressCountry { get; set; }

        public string BusinessHomePage { get; set; }
    }

    /// <summary>
    /// A distribution list; it is kept in a Contacts folder but is no contact.
    /// </summary>
    public class DistributionList : Item
    {
    }
}
