/*
 * Stand-in for the Independentsoft.Exchange client library (Exchange Web Services) and the Exchange
 * server behind it. The "server" (ExchangeServer below) keeps each mailbox's items in memory, so
 * what one call stores the next call reads back, also from another Service object.
 *
 * - Servers: one per Url (scheme, host and path, case-insensitive). Nothing is shared between Urls.
 * - Sign-in: every call checks Credentials first. No credentials, or an empty user name or password,
 *   gives the WebException "(401) Unauthorized". The first successful call of a user on a server
 *   records the password; later calls with another password get the same 401.
 * - Mailboxes: a folder id without a Mailbox means the signed-in user's own mailbox (named by the
 *   user name, "domain\user" when a domain is given); a folder id with a Mailbox opens that mailbox
 *   (every user may open every mailbox, as a delegate would). Each mailbox has a Calendar and a
 *   Contacts folder and nothing else.
 * - Items: CreateItem stores a copy of the item and gives it a new unique ItemId; a contact goes to
 *   Contacts and an appointment to Calendar unless a folder is given. Items are always handed out as
 *   copies, and always whole: the property paths a request names do not trim the answer. An item id
 *   finds the item in any mailbox of the same server. An unknown id gives a ServiceRequestException
 *   (ErrorItemNotFound); DeleteItem answers with an Error response instead.
 * - Views: a CalendarView finds the appointments that overlap its window, earliest start first, at
 *   most MaxEntriesReturned of them; an IndexedPageView pages through the folder in creation order.
 *   TotalItemsInView counts every match, IndexedPagingOffset is where the next page starts.
 * - Sync: every create, update and delete takes the next number of a change counter. A sync state is
 *   that counter as text; SyncItems reports what changed after the given state (all items as created
 *   when the state is empty) and returns the current counter as the new state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;

namespace Independentsoft.Exchange
{
    public enum RequestServerVersion
    {
        Exchange2010_SP1
    }

    public enum ResponseClass
    {
        Success,
        Error
    }

    public enum ConflictResolution
    {
        AlwaysOverwrite
    }

    public enum IndexBasePoint
    {
        Beginning
    }

    /// <summary>
    /// Appointments whose time overlaps the window from StartTime to EndTime.
    /// </summary>
    public class CalendarView
    {
        public CalendarView(DateTime startTime, DateTime endTime, int maxEntriesReturned)
        {
            StartTime = startTime;
            EndTime = endTime;
            MaxEntriesReturned = maxEntriesReturned;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public int MaxEntriesReturned { get; private set; }
    }

    /// <summary>
    /// One page of a folder: at most maxEntriesReturned items from the offset on, counted from the
    /// beginning of the folder.
    /// </summary>
    public class IndexedPageView
    {
        public IndexedPageView(int offset, IndexBasePoint basePoint, int maxEntriesReturned)
        {
            Offset = offset;
            MaxEntriesReturned = maxEntriesReturned;
        }

        internal int Offset { get; private set; }

        internal int MaxEntriesReturned { get; private set; }
    }

    public abstract class Restriction
    {
        internal abstract bool IsMatch(Item item);
    }

    /// <summary>
    /// Matches the items that have the given extended property.
    /// </summary>
    public class Exists : Restriction
    {
        private readonly ExtendedPropertyPath propertyPath;

        public Exists(ExtendedPropertyPath propertyPath)
        {
            this.propertyPath = propertyPath;
        }

        internal override bool IsMatch(Item item)
        {
            return item.ExtendedProperties[propertyPath] != null;
        }
    }

    public class Response
    {
        internal Response(ResponseClass responseClass)
        {
            ResponseClass = responseClass;
        }

        public ResponseClass ResponseClass { get; private set; }
    }

    public class FindItemResponse
    {
        internal FindItemResponse(ItemCollection items, int totalItemsInView, int indexedPagingOffset)
        {
            Items = items;
            TotalItemsInView = totalItemsInView;
            IndexedPagingOffset = indexedPagingOffset;
        }

        public ItemCollection Items { get; private set; }

        public int TotalItemsInView { get; private set; }

        public int IndexedPagingOffset { get; private set; }
    }

    public class SyncItemsResponse
    {
        internal SyncItemsResponse(string state)
        {
            State = state;
            CreatedItems = new ItemCollection();
            UpdatedItems = new ItemCollection();
            DeletedItems = new ItemIdCollection();
        }

        public string State { get; private set; }

        public ItemCollection CreatedItems { get; private set; }

        public ItemCollection UpdatedItems { get; private set; }

        public ItemIdCollection DeletedItems { get; private set; }
    }

    /// <summary>
    /// The server answered a request with an error.
    /// </summary>
    public class ServiceRequestException : Exception
    {
        internal ServiceRequestException(string responseCode, string message)
            : base(message)
        {
            XmlMessage = "<ResponseMessage ResponseClass=\"Error\"><MessageText>" + SecurityElement.Escape(message)
                + "</MessageText><ResponseCode>" + responseCode + "</ResponseCode></ResponseMessage>";
        }

        /// <summary>
        /// The error part of the server's answer.
        /// </summary>
        public string XmlMessage { get; private set; }
    }

    /// <summary>
    /// Client of the Exchange server at Url, signed in with Credentials.
    /// </summary>
    public class Service
    {
        public Service()
        {
        }

        public Service(string url, NetworkCredential credentials)
        {
            Url = url;
            Credentials = credentials;
        }

        public string Url { get; set; }

        public NetworkCredential Credentials { get; set; }

        public RequestServerVersion RequestServerVersion { get; set; }

        public ItemId CreateItem(Item item)
        {
            return CreateItem(item, null);
        }

        public ItemId CreateItem(Item item, StandardFolderId parentFolderId)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            ExchangeServer.Logon logon = ExchangeServer.SignIn(Url, Credentials);
            if (parentFolderId == null)
            {
                StandardFolder folder = item is Contact ? StandardFolder.Contacts : StandardFolder.Calendar;
                return ExchangeServer.CreateItem(logon, null, folder, item);
            }
            return ExchangeServer.CreateItem(logon, parentFolderId.Mailbox, parentFolderId.Id, item);
        }

        /// <summary>
        /// Creates the items one after the other; stops at the first one the server refuses.
        /// </summary>
        public ItemIdCollection CreateItem(ItemCollection items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            ItemIdCollection itemIds = new ItemIdCollection();
            foreach (Item item in items)
            {
                itemIds.Add(CreateItem(item));
            }
            return itemIds;
        }

        public Item GetItem(string itemId)
        {
            return GetItem(new ItemId(itemId));
        }

        public Item GetItem(ItemId itemId)
        {
            return GetItem(itemId, null);
        }

        public Item GetItem(ItemId itemId, PropertyPathCollection propertyPaths)
        {
            return ExchangeServer.GetItem(ExchangeServer.SignIn(Url, Credentials), itemId);
        }

        public ItemId UpdateItem(ItemId itemId, PropertyCollection properties)
        {
            return UpdateItem(itemId, properties, ConflictResolution.AlwaysOverwrite);
        }

        /// <summary>
        /// Sets the given properties on the item. Item ids carry no change key here, so there is never
        /// a conflict to resolve: the changes always overwrite.
        /// </summary>
        public ItemId UpdateItem(ItemId itemId, PropertyCollection properties, ConflictResolution conflictResolution)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            return ExchangeServer.UpdateItem(ExchangeServer.SignIn(Url, Credentials), itemId, properties);
        }

        public Response DeleteItem(ItemId itemId)
        {
            bool deleted = ExchangeServer.DeleteItem(ExchangeServer.SignIn(Url, Credentials), itemId);
            return new Response(deleted ? ResponseClass.Success : ResponseClass.Error);
        }

        /// <summary>
        /// Deletes the items; one response per id, in the same order.
        /// </summary>
        public IList<Response> DeleteItem(ItemIdCollection itemIds)
        {
            if (itemIds == null)
            {
                throw new ArgumentNullException("itemIds");
            }

            ExchangeServer.Logon logon = ExchangeServer.SignIn(Url, Credentials);
            List<Response> responses = new List<Response>();
            foreach (ItemId itemId in itemIds)
            {
                bool deleted = ExchangeServer.DeleteItem(logon, itemId);
                responses.Add(new Response(deleted ? ResponseClass.Success : ResponseClass.Error));
            }
            return responses;
        }

        public FindItemResponse FindItem(StandardFolderId folderId, PropertyPathCollection propertyPaths, CalendarView view)
        {
            if (folderId == null)
            {
                throw new ArgumentNullException("folderId");
            }
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            ExchangeServer.Logon logon = ExchangeServer.SignIn(Url, Credentials);
            // An appointment without duration counts when it lies inside the window.
            List<Appointment> found = ExchangeServer.FindItems(logon, folderId.Mailbox, folderId.Id)
                .OfType<Appointment>()
                .Where(x => x.StartTime < view.EndTime && (x.EndTime > view.StartTime || x.StartTime >= view.StartTime))
                .OrderBy(x => x.StartTime)
                .ToList();

            ItemCollection items = new ItemCollection();
            items.AddRange(found.Take(view.MaxEntriesReturned));
            return new FindItemResponse(items, found.Count, items.Count);
        }

        public FindItemResponse FindItem(StandardFolder folder, PropertyPathCollection propertyPaths, IndexedPageView view)
        {
            return FindItem(folder, propertyPaths, null, view);
        }

        public FindItemResponse FindItem(StandardFolder folder, PropertyPathCollection propertyPaths, Restriction restriction, IndexedPageView view)
        {
            return FindPage(new StandardFolderId(folder), restriction, view);
        }

        /// <summary>
        /// One page of a folder, in another user's mailbox when the folder id names one.
        /// </summary>
        public FindItemResponse FindItem(StandardFolderId folderId, PropertyPathCollection propertyPaths, IndexedPageView view)
        {
            return FindPage(folderId, null, view);
        }

        private FindItemResponse FindPage(StandardFolderId folderId, Restriction restriction, IndexedPageView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            ExchangeServer.Logon logon = ExchangeServer.SignIn(Url, Credentials);
            List<Item> found = ExchangeServer.FindItems(logon, folderId.Mailbox, folderId.Id)
                .Where(x => restriction == null || restriction.IsMatch(x))
                .ToList();

            ItemCollection items = new ItemCollection();
            items.AddRange(found.Skip(view.Offset).Take(view.MaxEntriesReturned));
            return new FindItemResponse(items, found.Count, view.Offset + items.Count);
        }

        /// <summary>
        /// Looks for the subfolders of a standard folder. The server's standard folders have none, so
        /// nothing is returned; the call still signs in and opens the mailbox, and fails as they do.
        /// </summary>
        public void FindFolder(StandardFolderId parentFolderId)
        {
            if (parentFolderId == null)
            {
                throw new ArgumentNullException("parentFolderId");
            }

            ExchangeServer.SignIn(Url, Credentials).MailboxName(parentFolderId.Mailbox);
        }

        public SyncItemsResponse SyncItems(StandardFolder folder, PropertyPathCollection propertyPaths, string state)
        {
            return ExchangeServer.SyncItems(ExchangeServer.SignIn(Url, Credentials), folder, state);
        }
    }

    /// <summary>
    /// The in-memory Exchange server behind every Service (see the comment at the top of the file).
    /// </summary>
    internal static class ExchangeServer
    {
        /// <summary>
        /// A signed-in user on one server.
        /// </summary>
        internal class Logon
        {
            internal Logon(string server, string user)
            {
                Server = server;
                User = user;
            }

            internal string Server { get; private set; }

            internal string User { get; private set; }

            /// <summary>
            /// The name of the mailbox a request addresses: the user's own one when mailbox is null.
            /// </summary>
            internal string MailboxName(Mailbox mailbox)
            {
                if (mailbox == null)
                {
                    return User;
                }
                if (string.IsNullOrEmpty(mailbox.EmailAddress))
                {
                    throw new ServiceRequestException("ErrorNonExistentMailbox", "The mailbox has no address.");
                }
                return mailbox.EmailAddress.ToLowerInvariant();
            }
        }

        /// <summary>
        /// One item of one folder; a deleted item stays as a tombstone (DeletedChange above 0) so that
        /// SyncItems can report it.
        /// </summary>
        private class StoredItem
        {
            public string Server { get; set; }

            public string Mailbox { get; set; }

            public StandardFolder Folder { get; set; }

            public Item Item { get; set; }

            public long CreatedChange { get; set; }

            public long ChangedChange { get; set; }

            public long DeletedChange { get; set; }
        }

        private static readonly object Lock = new object();
        private static readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        private static readonly List<StoredItem> items = new List<StoredItem>();
        private static readonly Dictionary<string, StoredItem> liveItemsById = new Dictionary<string, StoredItem>();
        private static long changeNumber;

        private static readonly Dictionary<string, Action<Item, string>> itemSetters = new Dictionary<string, Action<Item, string>>
        {
            { ItemPropertyPath.Subject.Key, (x, value) => x.Subject = value },
            { ItemPropertyPath.Body.Key, (x, value) => x.Body = value == null ? null : new Body(value) }
        };

        private static readonly Dictionary<string, Action<Appointment, string>> appointmentSetters = new Dictionary<string, Action<Appointment, string>>
        {
            { AppointmentPropertyPath.StartTime.Key, (x, value) => x.StartTime = ParseDate(value) },
            { AppointmentPropertyPath.EndTime.Key, (x, value) => x.EndTime = ParseDate(value) }
        };

        private static readonly Dictionary<string, Action<Contact, string>> contactSetters = new Dictionary<string, Action<Contact, string>>
        {
            { ItemPropertyPath.DisplayName.Key, (x, value) => x.DisplayName = value },
            { ContactPropertyPath.GivenName.Key, (x, value) => x.GivenName = value },
            { ContactPropertyPath.JobTitle.Key, (x, value) => x.JobTitle = value },
            { ContactPropertyPath.CompanyName.Key, (x, value) => x.CompanyName = value },
            { ContactPropertyPath.Email1Address.Key, (x, value) => x.Email1Address = value },
            { ContactPropertyPath.Email1DisplayName.Key, (x, value) => x.Email1DisplayName = value },
            { ContactPropertyPath.HomePhone.Key, (x, value) => x.HomePhone = value },
            { ContactPropertyPath.HomePhone2.Key, (x, value) => x.HomePhone2 = value },
            { ContactPropertyPath.MobilePhone.Key, (x, value) => x.MobilePhone = value },
            { ContactPropertyPath.BusinessPhone.Key, (x, value) => x.BusinessPhone = value },
            { ContactPropertyPath.BusinessAddressStreet.Key, (x, value) => x.BusinessAddressStreet = value },
            { ContactPropertyPath.BusinessAddressPostalCode.Key, (x, value) => x.BusinessAddressPostalCode = value },
            { ContactPropertyPath.BusinessAddressCountry.Key, (x, value) => x.BusinessAddressCountry = value },
            { ContactPropertyPath.BusinessHomePage.Key, (x, value) => x.BusinessHomePage = value }
        };

        /// <summary>
        /// Checks the Url and the credentials of a request (see the comment at the top of the file).
        /// </summary>
        internal static Logon SignIn(string url, NetworkCredential credentials)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new InvalidOperationException("The Url of the service is not set.");
            }
            Uri uri = new Uri(url);
            string server = uri.GetLeftPart(UriPartial.Path).TrimEnd('/').ToLowerInvariant();

            if (credentials == null || string.IsNullOrEmpty(credentials.UserName) || string.IsNullOrEmpty(credentials.Password))
            {
                throw Unauthorized();
            }
            string user = string.IsNullOrEmpty(credentials.Domain) ? credentials.UserName : credentials.Domain + "\\" + credentials.UserName;
            user = user.ToLowerInvariant();

            lock (Lock)
            {
                string key = server + "|" + user;
                string password;
                if (!passwords.TryGetValue(key, out password))
                {
                    passwords.Add(key, credentials.Password);
                }
                else if (password != credentials.Password)
                {
                    throw Unauthorized();
                }
            }
            return new Logon(server, user);
        }

        internal static ItemId CreateItem(Logon logon, Mailbox mailbox, StandardFolder folder, Item item)
        {
            string mailboxName = logon.MailboxName(mailbox);
            Item copy = item.Clone();
            Validate(copy);

            lock (Lock)
            {
                copy.ItemId = new ItemId(Guid.NewGuid().ToString("N"));
                copy.LastModifiedTime = DateTime.Now;
                changeNumber++;
                StoredItem stored = new StoredItem
                {
                    Server = logon.Server,
                    Mailbox = mailboxName,
                    Folder = folder,
                    Item = copy,
                    CreatedChange = changeNumber,
                    ChangedChange = changeNumber
                };
                items.Add(stored);
                liveItemsById.Add(copy.ItemId.Id, stored);
                return new ItemId(copy.ItemId.Id);
            }
        }

        internal static Item GetItem(Logon logon, ItemId itemId)
        {
            lock (Lock)
            {
                return Find(logon, itemId).Item.Clone();
            }
        }

        internal static ItemId UpdateItem(Logon logon, ItemId itemId, PropertyCollection properties)
        {
            lock (Lock)
            {
                StoredItem stored = Find(logon, itemId);
                Item updated = stored.Item.Clone();
                foreach (Property property in properties)
                {
                    Apply(updated, property);
                }
                Validate(updated);

                updated.LastModifiedTime = DateTime.Now;
                changeNumber++;
                stored.Item = updated;
                stored.ChangedChange = changeNumber;
                return new ItemId(updated.ItemId.Id);
            }
        }

        /// <summary>
        /// Deletes the item; false when there is no such item.
        /// </summary>
        internal static bool DeleteItem(Logon logon, ItemId itemId)
        {
            lock (Lock)
            {
                StoredItem stored = Lookup(logon, itemId);
                if (stored == null)
                {
                    return false;
                }

                changeNumber++;
                stored.DeletedChange = changeNumber;
                liveItemsById.Remove(stored.Item.ItemId.Id);
                return true;
            }
        }

        /// <summary>
        /// Copies of all items of a folder, in the order they were created.
        /// </summary>
        internal static List<Item> FindItems(Logon logon, Mailbox mailbox, StandardFolder folder)
        {
            string mailboxName = logon.MailboxName(mailbox);
            lock (Lock)
            {
                return items
                    .Where(x => x.DeletedChange == 0 && x.Server == logon.Server && x.Mailbox == mailboxName && x.Folder == folder)
                    .Select(x => x.Item.Clone())
                    .ToList();
            }
        }

        internal static SyncItemsResponse SyncItems(Logon logon, StandardFolder folder, string state)
        {
            lock (Lock)
            {
                long since = 0;
                if (!string.IsNullOrEmpty(state)
                    && (!long.TryParse(state, NumberStyles.None, CultureInfo.InvariantCulture, out since) || since > changeNumber))
                {
                    throw new ServiceRequestException("ErrorInvalidSyncStateData", "Synchronization state data is corrupt or otherwise invalid.");
                }

                SyncItemsResponse response = new SyncItemsResponse(changeNumber.ToString(CultureInfo.InvariantCulture));
                foreach (StoredItem stored in items)
                {
                    if (stored.Server != logon.Server || stored.Mailbox != logon.User || stored.Folder != folder)
                    {
                        continue;
                    }

                    if (stored.DeletedChange != 0)
                    {
                        // Items created and deleted since the state were never seen; leave them out.
                        if (stored.DeletedChange > since && stored.CreatedChange <= since)
                        {
                            response.DeletedItems.Add(new ItemId(stored.Item.ItemId.Id));
                        }
                    }
                    else if (stored.CreatedChange > since)
                    {
                        response.CreatedItems.Add(stored.Item.Clone());
                    }
                    else if (stored.ChangedChange > since)
                    {
                        response.UpdatedItems.Add(stored.Item.Clone());
                    }
                }
                return response;
            }
        }

        private static StoredItem Lookup(Logon logon, ItemId itemId)
        {
            StoredItem stored;
            if (itemId == null || itemId.Id == null || !liveItemsById.TryGetValue(itemId.Id, out stored) || stored.Server != logon.Server)
            {
                return null;
            }
            return stored;
        }

        private static StoredItem Find(Logon logon, ItemId itemId)
        {
            if (itemId == null || string.IsNullOrEmpty(itemId.Id))
            {
                throw new ServiceRequestException("ErrorInvalidIdEmpty", "Id must be non-empty.");
            }

            StoredItem stored = Lookup(logon, itemId);
            if (stored == null)
            {
                throw new ServiceRequestException("ErrorItemNotFound", "The specified object was not found in the store.");
            }
            return stored;
        }

        private static void Apply(Item item, Property property)
        {
            if (property == null || property.PropertyPath == null)
            {
                throw new ServiceRequestException("ErrorInvalidPropertySet", "A property to update has no property path.");
            }

            ExtendedPropertyPath extendedPath = property.PropertyPath as ExtendedPropertyPath;
            if (extendedPath != null)
            {
                // Setting an extended property to null removes it.
                ExtendedProperty existing = item.ExtendedProperties[extendedPath];
                if (existing != null)
                {
                    item.ExtendedProperties.Remove(existing);
                }
                if (property.Value != null)
                {
                    item.ExtendedProperties.Add(new ExtendedProperty { PropertyPath = extendedPath, Value = property.Value });
                }
                return;
            }

            string key = property.PropertyPath.Key;
            Action<Item, string> setItem;
            if (itemSetters.TryGetValue(key, out setItem))
            {
                setItem(item, property.Value);
                return;
            }

            Action<Appointment, string> setAppointment;
            Appointment appointment = item as Appointment;
            if (appointment != null && appointmentSetters.TryGetValue(key, out setAppointment))
            {
                setAppointment(appointment, property.Value);
                return;
            }

            Action<Contact, string> setContact;
            Contact contact = item as Contact;
            if (contact != null && contactSetters.TryGetValue(key, out setContact))
            {
                setContact(contact, property.Value);
                return;
            }

            throw new ServiceRequestException("ErrorInvalidPropertyForOperation", "The property " + key + " cannot be set on this item.");
        }

        private static void Validate(Item item)
        {
            Appointment appointment = item as Appointment;
            if (appointment != null && appointment.EndTime < appointment.StartTime)
            {
                throw new ServiceRequestException("ErrorCalendarEndDateIsEarlierThanStartDate", "EndDate is earlier than StartDate");
            }

            foreach (ExtendedProperty property in item.ExtendedProperties)
            {
                if (property == null || !(property.PropertyPath is ExtendedPropertyPath))
                {
                    throw new ServiceRequestException("ErrorInvalidExtendedProperty", "An extended property has no extended property path.");
                }

                PropertyName name = property.PropertyPath as PropertyName;
                int number;
                if (name != null && name.Type == MapiPropertyType.Integer
                    && !int.TryParse(property.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    throw new ServiceRequestException("ErrorInvalidExtendedPropertyValue", "The value of " + name.Name + " is not an integer.");
                }
            }
        }

        private static DateTime ParseDate(string value)
        {
            DateTime date;
            if (value == null || !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
            {
                throw new ServiceRequestException("ErrorInvalidValueForProperty", "The value is not a date: " + value);
            }
            return date;
        }

        private static WebException Unauthorized()
        {
            return new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
        }
    }
}
