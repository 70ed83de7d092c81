/*
 * Keeps an Exchange mailbox's contacts folder in line with a database list of resources, for one
 * resource owner per call to Sync. Sync sets the shared static state (current resource, service
 * connection, per-run changed-items list) and drives everything else. ContactExist maintains a
 * per-owner in-memory cache of mailbox contacts, either by a full paged reload or by an
 * incremental sync keyed on the owner's sync state. Sync deletes stale and duplicated contacts,
 * then updates or queues contacts through UpdateContact and AddContact. Queued new contacts are
 * created in blocks at the end, after which the cache is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Independentsoft.Exchange;
using System.Diagnostics;
using ContactsSync.Helper;
using CalendarSync;

namespace ContactsSync.Provider
{
    public static class Exchange
    {
        #region Private fields & methods

        /// <summary>
        /// Per owner RessID, numbered blocks (keys 1, 2, 3…) of new contacts waiting to be created,
        /// each block holding at most 300 contacts.
        /// </summary>
        private static Dictionary<int, Dictionary<int, ItemCollection>> usersContactsToCreate = new Dictionary<int, Dictionary<int, ItemCollection>>();
        /// <summary>
        /// Connection built by Sync for the current owner; every server call in the private methods
        /// goes through it.
        /// </summary>
        private static Service service;
        /// <summary>
        /// Per owner RessID, the cached mailbox contacts. It also holds contacts AddContact has
        /// queued but not yet created, which have no ItemId.
        /// </summary>
        private static Dictionary<int, ItemCollection> usersExistingContacts = new Dictionary<int, ItemCollection>();
        /// <summary>
        /// False makes the next ContactExist call clear the cache and reload it fully; true makes a
        /// call with a null resource run an incremental sync instead.
        /// </summary>
        private static bool alreadyLoadedContacts = false;
        public static string ConnectionString;
        /// <summary>
        /// Owner currently being synced; set by Sync and read by every private method to pick the
        /// cache entry and sync key.
        /// </summary>
        private static Ress ress;
        /// <summary>
        /// Contacts the incremental sync reported as changed in the mailbox during this run; Sync
        /// force-updates their resources from the database.
        /// </summary>
        private static List<Contact> updatedItems;

        /// <summary>
        /// Refreshes the cache (full reload or incremental sync, depending on alreadyLoadedContacts
        /// and whether resource is null), then reports whether a cached contact carries the
        /// resource's id. With a non-null resource and a loaded cache, no server call is made.
        /// </summary>
        private static bool ContactExist(CalenderSyncResourceContactList resource)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            try
            {
                // The Exists restriction limits the paged reload to contacts that carry the
                // resource-id extended property, so contacts without it are never cached, deleted
                // or deduplicated.
                Exists exists = new Exists(Util.wbRessIdProp);
                PropertyPathCollection contactProperties = new PropertyPathCollection();
                contactProperties.Add(ItemPropertyPath.CreatedTime);
                contactProperties.Add(ItemPropertyPath.LastModifiedTime);
                contactProperties.Add(ItemPropertyPath.LastModifierName);
                contactProperties.Add(Util.wbRessIdProp);
                contactProperties.Add(Util.wbLastUpdated);
                if (!alreadyLoadedContacts)
                {
                    // Clearing first makes the reload replace the cache instead of appending to
                    // it; this also drops queued, uncreated contacts from the cache.
                    usersExistingContacts[ress.RessID].Clear();
                    alreadyLoadedContacts = true;
                    int offsetPosition = 0;
                    while (true)
                    {
                        // Pages of 100 from the folder start. With 250 matching contacts, offsets
                        // go 0, 100, 200; the last response's offset reaches 250, equal to the
                        // total, and the loop ends.
                        IndexedPageView page = new IndexedPageView(offsetPosition, IndexBasePoint.Beginning, 100);
                        FindItemResponse findItemResponse = service.FindItem(StandardFolder.Contacts, contactProperties, exists, page);

                        for (int i = 0; i < findItemResponse.Items.Count; ++i)
                            if (findItemResponse.Items[i] is Contact)
                            {
                                Contact item = (Contact)findItemResponse.Items[i];
                                usersExistingContacts[ress.RessID].Add(item);
                            }

                        if (findItemResponse.IndexedPagingOffset >= findItemResponse.TotalItemsInView)
                            break;

                        // The response's offset is used as the start of the next page.
                        offsetPosition = findItemResponse.IndexedPagingOffset;
                    }
                }
                else
                    if (resource == null) //This was added to be called for new users. Exchange won't accept to have a Sync Request with an empty state.
                    {
                        // The stored state tells the server which changes have already been
                        // reported; the new state is written back at the end of this branch.
                        string state = ress.ContactSyncKey;
                        SyncItemsResponse syncResponse = service.SyncItems(StandardFolder.Contacts, contactProperties, state);

                        foreach (ItemId deletedItem in syncResponse.DeletedItems)
                        {
                            // Deleted items are matched by ItemId, so queued contacts without an
                            // ItemId are never removed here.
                            Contact contact = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => x.ItemId != null && x.ItemId.Id == deletedItem.Id);
                            if (contact != null)
                                usersExistingContacts[ress.RessID].Remove(contact);
                        }
                        // Changed contacts are not merged into the cache, only recorded so Sync
                        // can overwrite them with database values.
                        foreach (Contact item in syncResponse.UpdatedItems.OfType<Contact>())
                            updatedItems.Add(item);

                        // Advancing the key means the next incremental sync reports only changes
                        // made after this one.
                        ress.ContactSyncKey = syncResponse.State;
                    }
                if (resource != null)
                {
                    // Matching is by the resource-id property, read through Util.GetRessId,
                    // against the current cache.
                    bool contactExists = usersExistingContacts[ress.RessID].Cast<Contact>().Any(x => Util.GetRessId(x) == resource.ResourceId);

                    if (contactExists)
                        return true;
                }
                return false;
            }
            finally
            {
                watch.Stop();
                Console.WriteLine(watch.Elapsed.ToString() + " - Contact exists");
            }
        }

        /// <summary>
        /// Builds a new contact from a database row and queues it for block creation in Sync;
        /// nothing is sent to the server here.
        /// </summary>
        private static void AddContact(CalenderSyncResourceContactList resource)
        {
            //Avoid DUPLICATES!
            if (ContactExist(resource))
                return;

            try
            {
                #region SETUP EXCHANGE PROPERTIES

                ExtendedProperty ressIdProperty = new ExtendedProperty(Util.wbRessIdProp, resource.ResourceId);
                // The date is stored as text from DateTime.ToString, and a null date becomes
                // DateTime.MinValue's text. UpdateContact compares this same text form, so both
                // places must format it identically.
                ExtendedProperty lastUpdatedProperty = new ExtendedProperty(Util.wbLastUpdated, resource.ResourceLastUpdated.GetValueOrDefault().ToString());
                // The resource type id goes into an integer property in the PublicStrings set;
                // nothing in this file reads it back.
                PropertyName resourceTypeIdName = new PropertyName("wbResourceTypeId", StandardPropertySet.PublicStrings, MapiPropertyType.Integer);
                ExtendedProperty resourceTypeIdProperty = new ExtendedProperty(resourceTypeIdName, resource.ResourceTypeId);


                Contact newContact = new Contact();
                newContact.DisplayName = resource.ResourceName;
                newContact.GivenName = resource.ResourceName;
                newContact.JobTitle = resource.PostTitle;
                newContact.FileAsMapping = FileAsMapping.FirstCommaLastFileAs;
                newContact.CompanyName = resource.CompanyName;
                newContact.Email1Address = resource.Email;
                newContact.Email1DisplayName = newContact.GivenName;
                newContact.Email1Type = "SMTP";
                newContact.HomePhone = resource.Telephone1;
                newContact.HomePhone2 = resource.Telephone2;
                newContact.MobilePhone = resource.MobilePhone;
                newContact.BusinessPhone = resource.CompanyTelephone;
                newContact.BusinessAddressStreet = resource.CompanyAddressLine1;
                newContact.BusinessAddressPostalCode = resource.CompanyPostCode;
                newContact.BusinessAddressCountry = resource.CompanyCountry;
                newContact.BusinessHomePage = resource.WebAddress;


                newContact.ExtendedProperties.Add(ressIdProperty);
                newContact.ExtendedProperties.Add(lastUpdatedProperty);
                newContact.ExtendedProperties.Add(resourceTypeIdProperty);
                #endregion
                // Caching the contact before it exists on the server lets later ContactExist calls
                // in this run find it. A ResourceId listed twice in the database is therefore
                // queued only once.
                usersExistingContacts[ress.RessID].Add(newContact);
                if (usersContactsToCreate[ress.RessID].Count == 0)
                {
                    ItemCollection itemCollection = new ItemCollection();
                    itemCollection.Add(newContact);
                    usersContactsToCreate[ress.RessID].Add(1, itemCollection);
                }
                else
                {
                    // Blocks fill in order. For 650 new contacts, block 1 gets 300, block 2 gets
                    // 300 and block 3 gets 50; each new key is the block count plus one.
                    KeyValuePair<int, ItemCollection> last = usersContactsToCreate[ress.RessID].Last();
                    if (last.Value.Count >= 300)
                    {
                        ItemCollection itemCollection = new ItemCollection();
                        itemCollection.Add(newContact);
                        usersContactsToCreate[ress.RessID].Add(usersContactsToCreate[ress.RessID].Count + 1, itemCollection);
                    }
                    else
                        last.Value.Add(newContact);
                }

                Console.WriteLine("Added: " + resource.ResourceName);
            }
            catch (ServiceRequestException exc)
            {
                Console.WriteLine("Error: " + exc.Message);
                Console.WriteLine("Error: " + exc.XmlMessage);
            }
            catch (WebException exc)
            {
                Console.WriteLine("Error: " + exc.Message);
            }

        }

        /// <summary>
        /// Pushes a database row's fields onto the matching mailbox contact, skipping the write
        /// when the stored last-updated text matches unless forceUpdate is set. It then replaces
        /// the cached copy with a fresh server copy.
        /// </summary>
        private static void UpdateContact(CalenderSyncResourceContactList resource, bool forceUpdate)
        {
            Contact contact = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => Util.GetRessId(x) == resource.ResourceId);
            // A null ItemId marks a contact that is queued but not yet created, which cannot be
            // updated.
            if (contact != null && contact.ItemId != null)
            {
                //WE NEED TO COMPARE THE INNER LAST_MODIFIED_DATE...
                if (contact.ExtendedProperties[Util.wbLastUpdated].Value == resource.ResourceLastUpdated.GetValueOrDefault().ToString() && !forceUpdate)
                    return;

                try
                {
                    PropertyCollection properties = new PropertyCollection();
                    // Empty strings become null so the field is set without a value instead of to
                    // an empty string.
                    Property displayName = new Property(ItemPropertyPath.DisplayName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property givenName = new Property(ContactPropertyPath.GivenName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property jobTitle = new Property(ContactPropertyPath.JobTitle, string.IsNullOrEmpty(resource.PostTitle) ? null : resource.PostTitle);
                    Property companyName = new Property(ContactPropertyPath.CompanyName, string.IsNullOrEmpty(resource.CompanyName) ? null : resource.CompanyName);
                    Property email1Address = new Property(ContactPropertyPath.Email1Address, string.IsNullOrEmpty(resource.Email) ? null : resource.Email);
                    Property email1DisplayName = new Property(ContactPropertyPath.Email1DisplayName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property homePhone = new Property(ContactPropertyPath.HomePhone, string.IsNullOrEmpty(resource.Telephone1) ? null : resource.Telephone1);
                    Property homePhone2 = new Property(ContactPropertyPath.HomePhone2, string.IsNullOrEmpty(resource.Telephone2) ? null : resource.Telephone2);
                    Property mobilePhone = new Property(ContactPropertyPath.MobilePhone, string.IsNullOrEmpty(resource.MobilePhone) ? null : resource.MobilePhone);
                    Property businessPhone = new Property(ContactPropertyPath.BusinessPhone, string.IsNullOrEmpty(resource.CompanyTelephone) ? null : resource.CompanyTelephone);
                    Property businessAddressStreet = new Property(ContactPropertyPath.BusinessAddressStreet, string.IsNullOrEmpty(resource.CompanyAddressLine1) ? null : resource.CompanyAddressLine1);
                    Property businessAddressPostalCode = new Property(ContactPropertyPath.BusinessAddressPostalCode, string.IsNullOrEmpty(resource.CompanyPostCode) ? null : resource.CompanyPostCode);
                    Property businessAddressCountry = new Property(ContactPropertyPath.BusinessAddressCountry, string.IsNullOrEmpty(resource.CompanyCountry) ? null : resource.CompanyCountry);
                    Property businessHomePage = new Property(ContactPropertyPath.BusinessHomePage, string.IsNullOrEmpty(resource.WebAddress) ? null : resource.WebAddress);
                    ExtendedProperty lastUpdated = new ExtendedProperty(Util.wbLastUpdated, resource.ResourceLastUpdated.GetValueOrDefault().ToString());

                    properties.Add(displayName);
                    properties.Add(email1Address);
                    properties.Add(givenName);
                    properties.Add(jobTitle);
                    properties.Add(companyName);
                    properties.Add(email1DisplayName);
                    properties.Add(homePhone);
                    properties.Add(homePhone2);
                    properties.Add(mobilePhone);
                    properties.Add(businessPhone);
                    properties.Add(businessAddressStreet);
                    properties.Add(businessAddressPostalCode);
                    properties.Add(businessAddressCountry);
                    properties.Add(businessHomePage);
                    properties.Add(lastUpdated);
                    int extendedPropertyIndex = 0;
                    // Keeps the in-memory copy's last-updated value in step with what is sent, so
                    // a repeated non-forced call sees matching text and returns early.
                    foreach (ExtendedProperty epRec in contact.ExtendedProperties)
                    {
                        //Comparing the object isn't working, so comparing the name.
                        if (((PropertyName)epRec.PropertyPath).Name == Util.wbLastUpdated.Name)
                            contact.ExtendedProperties[extendedPropertyIndex].Value = resource.ResourceLastUpdated.GetValueOrDefault().ToString();
                        extendedPropertyIndex++;
                    }
                    // AlwaysOverwrite means mailbox edits to these fields are replaced by the
                    // database values.
                    service.UpdateItem(contact.ItemId, properties, ConflictResolution.AlwaysOverwrite);

                    //Now get the updated version, get the createddate and refresh the memory Object with the newest data.
                    PropertyPathCollection refreshProperties = new PropertyPathCollection();
                    refreshProperties.Add(ItemPropertyPath.CreatedTime);
                    refreshProperties.Add(ItemPropertyPath.LastModifiedTime);
                    refreshProperties.Add(ItemPropertyPath.LastModifierName);
                    refreshProperties.Add(Util.wbRessIdProp);
                    refreshProperties.Add(Util.wbLastUpdated);

                    // Re-reading fetches the server's new LastModifiedTime, which Sync compares
                    // against ResourceLastUpdated, and swaps it into the cache in place of the old
                    // object.
                    Item item = service.GetItem(contact.ItemId, refreshProperties);
                    usersExistingContacts[ress.RessID].Remove(contact);
                    usersExistingContacts[ress.RessID].Add(item);

                    Console.WriteLine("Updated: " + resource.ResourceName);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Error: " + exc);
                }
            }
        }
        #endregion

        #region Public fields

        /// <summary>
        /// Fallback server URL, used when the owner has no sync server URL of its own.
        /// </summary>
        public static string AdminServerUrl { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// One full sync for one owner. It loads or refreshes the cache, wipes the folder on a
        /// first run, deletes contacts whose resource is gone and every copy of duplicated ones,
        /// updates or queues the rest, and finally creates the queued blocks.
        /// </summary>
        public static void Sync(Ress resource)
        {
            var syncWatch = new Stopwatch();
            syncWatch.Start();
            ress = resource;
            // The stored password is decrypted with Util.DecryptString before the credential is
            // built.
            NetworkCredential calendarImport = new NetworkCredential(ress.CalendarImportUser, Util.DecryptString(ress.CalendarImportPassword, "DECRYPTION_KEY_PLACEHOLDER"));
            service = new Service(ress.CalenderSyncServerURL ?? AdminServerUrl, calendarImport);
            // Leaving here happens before updatedItems and the per-owner dictionaries are set up,
            // so nothing else in this method runs.
            if (string.IsNullOrEmpty(service.Url))
                return;

            service.RequestServerVersion = RequestServerVersion.Exchange2010_SP1;

            // A fresh list per run, so changes reported in earlier runs are not force-updated
            // again.
            updatedItems = new List<Contact>();
            if (!usersExistingContacts.ContainsKey(ress.RessID))
                usersExistingContacts.Add(ress.RessID, new ItemCollection());
            if (!usersContactsToCreate.ContainsKey(ress.RessID))
                usersContactsToCreate.Add(ress.RessID, new Dictionary<int, ItemCollection>());

            using (DataClassesDataContext context = new DataClassesDataContext(ConnectionString))
            {
                // An empty sync key marks an owner never synced: every cached contact is deleted
                // on the server and the cache emptied.
                if (string.IsNullOrEmpty(ress.ContactSyncKey))
                {
                    var removeAllWatch = new Stopwatch();
                    removeAllWatch.Start();
                    //This means that the process hasn't been ran before. So we have to remove all the contacts and start again.
                    ContactExist(null); //Get all the data.
                    if(usersExistingContacts[ress.RessID].Count > 0)
                    {
                        ItemIdCollection allContactIds = new ItemIdCollection();
                        foreach (ItemId contactId in usersExistingContacts[ress.RessID].Cast<Contact>().Select(x => x.ItemId))
                            allContactIds.Add(contactId);
                        service.DeleteItem(allContactIds);
                        usersExistingContacts[ress.RessID].Clear();
                    }
                    removeAllWatch.Stop();
                    Console.WriteLine(removeAllWatch.Elapsed.ToString() + " - Remove all");
                }
                // An empty cache (new owner, or just wiped) makes the next ContactExist call do a
                // full paged load; otherwise it syncs incrementally.
                alreadyLoadedContacts = usersExistingContacts[ress.RessID].Count != 0;

                #region SyncActions
                //Get delete, update & new

                //Delete dataset
                var dbWatch = new Stopwatch();
                var resourceIds = context.GetUserResourceContactList(resource.RessID, resource.RessID).Select(x => x.ResourceId).ToList();
                dbWatch.Stop();
                Console.WriteLine(dbWatch.Elapsed.ToString() + " - Get DB data");

                ContactExist(null); //Get all the data.
                var cleanUpWatch = new Stopwatch();
                cleanUpWatch.Start();

                ItemIdCollection removedContactIds = new ItemIdCollection();
                // Contacts whose resource id is no longer in the database list are deleted on the
                // server; they are not removed from the cache here.
                var contactsToDelete = usersExistingContacts[resource.RessID].Cast<Contact>().Where(x => !resourceIds.Contains(Util.GetRessId(x))).ToList();
                contactsToDelete.ForEach(x => removedContactIds.Add(x.ItemId));

                if (removedContactIds.Count > 0)
                    service.DeleteItem(removedContactIds);
                
                // Each pass scans the first 1000 cached contacts for ids that occur more than once
                // in the whole cache. Every copy is removed, none kept; for cache A, A, B, the
                // first pass removes both A's and the second finds none. The add step then
                // recreates A if it is still listed.
                while ((contactsToDelete = usersExistingContacts[resource.RessID].Cast<Contact>().Take(1000).Where(x => usersExistingContacts[resource.RessID].Cast<Contact>().Count(y => Util.GetRessId(y) == Util.GetRessId(x)) > 1).ToList()).Count > 0)
                {
                    ItemIdCollection ids = new ItemIdCollection();
                    contactsToDelete.ForEach(x =>
                    {
                        usersExistingContacts[resource.RessID].Remove(x);
                        ids.Add(x.ItemId);
                    });
                    try
                    {
                        service.DeleteItem(ids);
                    }catch(Exception) { alreadyLoadedContacts = false; }
                }
                
                cleanUpWatch.Stop();
                Console.WriteLine(cleanUpWatch.Elapsed.ToString() + " - Clean up & duplicate");

                //Update / Add dataset
                dbWatch.Start();
                // Loads the full rows for the same set of resource ids fetched above.
                var resourceContactList = context.CalenderSyncResourceContactLists.Where(x => context.GetUserResourceContactList(resource.RessID, resource.RessID).Select(y => y.ResourceId).Contains(x.ResourceId)).ToList();
                dbWatch.Stop();
                Console.WriteLine(dbWatch.Elapsed.ToString() + " - Get DB data");

                var addWatch = new Stopwatch();
                addWatch.Start();
                foreach (CalenderSyncResourceContactList r in resourceContactList)
                {
                    Contact alreadyExistingContact = usersExistingContacts[resource.RessID].Cast<Contact>().FirstOrDefault(x => Util.GetRessId(x) == r.ResourceId);
                    if (alreadyExistingContact != null)
                    {
                        // The comparison is false when ResourceLastUpdated is null, so such rows
                        // are only updated through the forced path below.
                        if (r.ResourceLastUpdated > alreadyExistingContact.LastModifiedTime)//Only if it is newer
                            UpdateContact(r, false);
                        // A contact changed in the mailbox since the last sync is overwritten from
                        // the database even when its last-updated text matches.
                        if (updatedItems.Any(x => Util.GetRessId(x) == r.ResourceId))
                            UpdateContact(r, true);
                    }
                    else
                        AddContact(r);
                }
                // With a loaded cache this advances the sync key past the updates just made, so
                // later runs do not report them as mailbox changes.
                ContactExist(null);
                #region ProcessInBlocks
                if (usersContactsToCreate[resource.RessID].Count > 0)
                {
                    foreach (KeyValuePair<int, ItemCollection> block in usersContactsToCreate[resource.RessID])
                    {
                        try
                        {
                            // Each block is created in one request. If it fails, the contacts are
                            // retried one at a time, and those that still fail are logged and
                            // skipped.
                            service.CreateItem(block.Value);
                        }catch(Exception)
                        {
                            foreach(Contact con in block.Value)
                            {
                                try
                                {
                                    service.CreateItem(con);
                                }catch(Exception ex)
                                {
                                    Console.WriteLine(con.CompanyName);
                                    Console.WriteLine(con.DisplayName);
                                    Console.WriteLine(ex.ToString());
                                }
                            }
                        }
                    }
                    // Clearing the queue and the loaded flag makes the first call below reload the
                    // cache with the created contacts and their ItemIds. The second call, with the
                    // cache loaded, runs an incremental sync that moves the sync key forward.
                    usersContactsToCreate[resource.RessID].Clear();
                    alreadyLoadedContacts = false;
                    ContactExist(null);
                    ContactExist(null);
                }
                #endregion
                addWatch.Stop();
                Console.WriteLine(addWatch.Elapsed.ToString() + " - Add contacts");
                #endregion
            }
            syncWatch.Stop();
            Console.WriteLine(syncWatch.Elapsed.ToString());
        }


        #endregion
        /// <summary>
        /// Clamps a date to no earlier than 1900-01-01 midnight: DateTime.MinValue becomes
        /// 1900-01-01, while a 2000 date is returned unchanged.
        /// </summary>
        public static DateTime ToMinimumSQLServerDateTime(this DateTime date)
        {
            DateTime minimumSQLServerDateTime = new DateTime(1900, 01, 01, 0, 0, 0);
            return minimumSQLServerDateTime > date ? minimumSQLServerDateTime : date;
        }
    }
}
