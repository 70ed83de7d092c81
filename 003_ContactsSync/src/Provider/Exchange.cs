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

        private static Dictionary<int, Dictionary<int, ItemCollection>> usersContactsToCreate = new Dictionary<int, Dictionary<int, ItemCollection>>();
        private static Service service;
        private static Dictionary<int, ItemCollection> usersExistingContacts = new Dictionary<int, ItemCollection>();
        private static bool alreadyLoadedContacts = false;
        public static string ConnectionString;
        private static Ress ress;
        private static List<Contact> updatedItem;

        private static bool ContactExist(CalenderSyncResourceContactList resource)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            try
            {
                Exists exists = new Exists(Util.wbRessIdProp);
                PropertyPathCollection tmpPropC = new PropertyPathCollection();
                tmpPropC.Add(ItemPropertyPath.CreatedTime);
                tmpPropC.Add(ItemPropertyPath.LastModifiedTime);
                tmpPropC.Add(ItemPropertyPath.LastModifierName);
                tmpPropC.Add(Util.wbRessIdProp);
                tmpPropC.Add(Util.wbLastUpdated);
                if (!alreadyLoadedContacts)
                {
                    usersExistingContacts[ress.RessID].Clear();
                    alreadyLoadedContacts = true;
                    int offsetPosition = 0;
                    while (true)
                    {
                        IndexedPageView page = new IndexedPageView(offsetPosition, IndexBasePoint.Beginning, 100);
                        FindItemResponse findItemResponse = service.FindItem(StandardFolder.Contacts, tmpPropC, exists, page);

                        for (int i = 0; i < findItemResponse.Items.Count; ++i)
                            if (findItemResponse.Items[i] is Contact)
                            {
                                Contact item = (Contact)findItemResponse.Items[i];
                                usersExistingContacts[ress.RessID].Add(item);
                            }

                        if (findItemResponse.IndexedPagingOffset >= findItemResponse.TotalItemsInView)
                            break;

                        offsetPosition = findItemResponse.IndexedPagingOffset;
                    }
                }
                else
                    if (resource == null) //This was added to be called for new users. Exchange won't accept to have a Sync Request with an empty state.
                    {
                        string state = ress.ContactSyncKey;
                        SyncItemsResponse syncResponse = service.SyncItems(StandardFolder.Contacts, tmpPropC, state);

                        foreach (ItemId deletedItem in syncResponse.DeletedItems)
                        {
                            Contact contact = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => x.ItemId != null && x.ItemId.Id == deletedItem.Id);
                            if (contact != null)
                                usersExistingContacts[ress.RessID].Remove(contact);
                        }
                        foreach (Contact item in syncResponse.UpdatedItems.OfType<Contact>())
                            updatedItem.Add(item);

                        ress.ContactSyncKey = syncResponse.State;
                    }
                if (resource != null)
                {
                    bool exists1 = usersExistingContacts[ress.RessID].Cast<Contact>().Any(x => Util.GetRessId(x) == resource.ResourceId);

                    if (exists1)
                        return true;
                }
                return false;
            }
            finally
            {
                watch.Stop();
                var s = watch.Elapsed.ToString() + " - Contact exists";
                Console.WriteLine(s);
            }
        }

        private static void AddContact(CalenderSyncResourceContactList resource)
        {
            //Avoid DUPLICATES!
            if (ContactExist(resource))
                return;

            try
            {
                #region SETUP EXCHANGE PROPERTIES

                ExtendedProperty ep1 = new ExtendedProperty(Util.wbRessIdProp, (long)resource.ResourceId);
                ExtendedProperty ep2 = new ExtendedProperty(Util.wbLastUpdated, resource.ResourceLastUpdated.GetValueOrDefault().ToString());
                PropertyName propName = new PropertyName("wbResourceTypeId", StandardPropertySet.PublicStrings, MapiPropertyType.Integer);
                ExtendedProperty ep3 = new ExtendedProperty(propName, (long)resource.ResourceTypeId);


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


                newContact.ExtendedProperties.Add(ep1);
                newContact.ExtendedProperties.Add(ep2);
                newContact.ExtendedProperties.Add(ep3);
                #endregion
                usersExistingContacts[ress.RessID].Add(newContact);
                if (usersContactsToCreate[ress.RessID].Count == 0)
                {
                    ItemCollection itemCollection = new ItemCollection();
                    itemCollection.Add(newContact);
                    usersContactsToCreate[ress.RessID].Add(1, itemCollection);
                }
                else
                {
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

        private static void UpdateContact(CalenderSyncResourceContactList resource, bool forceUpdate)
        {
            Contact contact = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => Util.GetRessId(x) == resource.ResourceId);
            if (contact != null && contact.ItemId != null)
            {
                //WE NEED TO COMPARE THE INNER LAST_MODIFIED_DATE...
                if (((ExtendedProperty)contact.ExtendedProperties[Util.wbLastUpdated]).Value == resource.ResourceLastUpdated.GetValueOrDefault().ToString() && !forceUpdate)
                    return;

                try
                {
                    PropertyCollection pc = new PropertyCollection();
                    Property prop1 = new Property(ItemPropertyPath.DisplayName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property prop22 = new Property(ContactPropertyPath.GivenName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property prop23 = new Property(ContactPropertyPath.JobTitle, string.IsNullOrEmpty(resource.PostTitle) ? null : resource.PostTitle);
                    Property prop24 = new Property(ContactPropertyPath.CompanyName, string.IsNullOrEmpty(resource.CompanyName) ? null : resource.CompanyName);
                    Property prop25 = new Property(ContactPropertyPath.Email1Address, string.IsNullOrEmpty(resource.Email) ? null : resource.Email);
                    Property prop26 = new Property(ContactPropertyPath.Email1DisplayName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property prop27 = new Property(ContactPropertyPath.HomePhone, string.IsNullOrEmpty(resource.Telephone1) ? null : resource.Telephone1);
                    Property prop28 = new Property(ContactPropertyPath.HomePhone2, string.IsNullOrEmpty(resource.Telephone2) ? null : resource.Telephone2);
                    Property prop29 = new Property(ContactPropertyPath.MobilePhone, string.IsNullOrEmpty(resource.MobilePhone) ? null : resource.MobilePhone);
                    Property prop30 = new Property(ContactPropertyPath.BusinessPhone, string.IsNullOrEmpty(resource.CompanyTelephone) ? null : resource.CompanyTelephone);
                    Property prop31 = new Property(ContactPropertyPath.BusinessAddressStreet, string.IsNullOrEmpty(resource.CompanyAddressLine1) ? null : resource.CompanyAddressLine1);
                    Property prop32 = new Property(ContactPropertyPath.BusinessAddressPostalCode, string.IsNullOrEmpty(resource.CompanyPostCode) ? null : resource.CompanyPostCode);
                    Property prop33 = new Property(ContactPropertyPath.BusinessAddressCountry, string.IsNullOrEmpty(resource.CompanyCountry) ? null : resource.CompanyCountry);
                    Property prop34 = new Property(ContactPropertyPath.BusinessHomePage, string.IsNullOrEmpty(resource.WebAddress) ? null : resource.WebAddress);
                    ExtendedProperty ep = new ExtendedProperty(Util.wbLastUpdated, resource.ResourceLastUpdated.GetValueOrDefault().ToString());

                    pc.Add(prop1);
                    pc.Add(prop25);
                    pc.Add(prop22);
                    pc.Add(prop23);
                    pc.Add(prop24);
                    pc.Add(prop26);
                    pc.Add(prop27);
                    pc.Add(prop28);
                    pc.Add(prop29);
                    pc.Add(prop30);
                    pc.Add(prop31);
                    pc.Add(prop32);
                    pc.Add(prop33);
                    pc.Add(prop34);
                    pc.Add(ep);
                    int extendedPropertyIndex = 0;
                    foreach (ExtendedProperty epRec in contact.ExtendedProperties)
                    {
                        //Comparing the object isn't working, so comparing the name.
                        if (((PropertyName)epRec.PropertyPath).Name == Util.wbLastUpdated.Name)
                            ((Property)contact.ExtendedProperties[extendedPropertyIndex]).Value = resource.ResourceLastUpdated.GetValueOrDefault().ToString();
                        extendedPropertyIndex++;
                    }
                    service.UpdateItem(contact.ItemId, pc, ConflictResolution.AlwaysOverwrite);

                    //Now get the updated version, get the createddate and refresh the memory Object with the newest data.
                    PropertyPathCollection properties2 = new PropertyPathCollection();
                    properties2.Add(ItemPropertyPath.CreatedTime);
                    properties2.Add(ItemPropertyPath.LastModifiedTime);
                    properties2.Add(ItemPropertyPath.LastModifierName);
                    properties2.Add(Util.wbRessIdProp);
                    properties2.Add(Util.wbLastUpdated);

                    Item item = service.GetItem(contact.ItemId, properties2);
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

        public static string AdminServerUrl { get; set; }

        #endregion

        #region Public Methods
        public static void Sync(Ress resource)
        {
            var stp1 = new Stopwatch();
            stp1.Start();
            ress = resource;
            NetworkCredential calendarImport = new NetworkCredential(ress.CalendarImportUser, Util.DecryptString(ress.CalendarImportPassword, "DECRYPTION_KEY_PLACEHOLDER"));
            service = new Service(ress.CalenderSyncServerURL ?? AdminServerUrl, calendarImport);
            if (string.IsNullOrEmpty(service.Url))
                return;

            service.RequestServerVersion = RequestServerVersion.Exchange2010_SP1;

            updatedItem = new List<Contact>();
            if (!usersExistingContacts.ContainsKey(ress.RessID))
                usersExistingContacts.Add(ress.RessID, new ItemCollection());
            if (!usersContactsToCreate.ContainsKey(ress.RessID))
                usersContactsToCreate.Add(ress.RessID, new Dictionary<int, ItemCollection>());

            using (DataClassesDataContext context = new DataClassesDataContext(ConnectionString))
            {
                if (string.IsNullOrEmpty(ress.ContactSyncKey))
                {
                    var stpD = new Stopwatch();
                    stpD.Start();
                    //This means that the process hasn't been ran before. So we have to remove all the contacts and start again.
                    ContactExist(null); //Get all the data.
                    if(usersExistingContacts[ress.RessID].Count > 0)
                    {
                        ItemIdCollection tmpDel = new ItemIdCollection();
                        foreach (ItemId tmpItem in (usersExistingContacts[ress.RessID].Cast<Contact>().Select(x => x.ItemId)))
                            tmpDel.Add(tmpItem);
                        service.DeleteItem(tmpDel);
                        usersExistingContacts[ress.RessID].Clear();
                    }
                    stpD.Stop();
                    var ss2 = stpD.Elapsed.ToString() + " - Remove all";
                    Console.WriteLine(ss2);
                }
                alreadyLoadedContacts = usersExistingContacts[ress.RessID].Count == 0 ? false : true;

                #region SyncActions
                //Get delete, update & new

                //Delete dataset
                var stp2 = new Stopwatch();
                var resses = context.GetUserResourceContactList(resource.RessID, resource.RessID).Select(x => x.ResourceId).ToList();
                stp2.Stop();
                var s2 = stp2.Elapsed.ToString() + " - Get DB data";
                Console.WriteLine(s2);

                ContactExist(null); //Get all the data.
                var stp4 = new Stopwatch();
                stp4.Start();

                ItemIdCollection tmpItemIdContainer = new ItemIdCollection();
                var tmpList = usersExistingContacts[resource.RessID].Cast<Contact>().Where(x => !resses.Contains(Util.GetRessId(x))).ToList();
                tmpList.ForEach(x => tmpItemIdContainer.Add(x.ItemId));

                if (tmpItemIdContainer.Count > 0)
                    service.DeleteItem(tmpItemIdContainer);
                
                while ((tmpList = usersExistingContacts[resource.RessID].Cast<Contact>().Take(1000).Where(x => usersExistingContacts[resource.RessID].Cast<Contact>().Count(y => Util.GetRessId(y) == Util.GetRessId(x)) > 1).ToList()).Count > 0)
                {
                    ItemIdCollection ids = new ItemIdCollection();
                    tmpList.ForEach(x =>
                    {
                        usersExistingContacts[resource.RessID].Remove(x);
                        ids.Add(x.ItemId);
                    });
                    try
                    {
                        service.DeleteItem(ids);
                    }catch(Exception) { alreadyLoadedContacts = false; }
                }
                
                stp4.Stop();
                var s24 = stp4.Elapsed.ToString() + " - Clean up & duplicate";
                Console.WriteLine(s24);

                //Update / Add dataset
                stp2.Start();
                var resourceContactList = context.CalenderSyncResourceContactLists.Where(x => context.GetUserResourceContactList(resource.RessID, resource.RessID).Select(y => y.ResourceId).Contains(x.ResourceId)).ToList();
                stp2.Stop();
                var s22 = stp2.Elapsed.ToString() + " - Get DB data";
                Console.WriteLine(s22);
                var tc11 = usersExistingContacts[resource.RessID].Cast<Contact>().ToList();
                var tc22 = tc11.Select(x => Util.GetRessId(x)).ToList();
                
                var stp1123 = new Stopwatch();
                stp1123.Start();
                foreach (CalenderSyncResourceContactList r in resourceContactList)
                {
                    Contact alreadyExistingContact = usersExistingContacts[resource.RessID].Cast<Contact>().FirstOrDefault(x => Util.GetRessId(x) == r.ResourceId);
                    if (alreadyExistingContact != null)
                    {
                        if (r.ResourceLastUpdated > alreadyExistingContact.LastModifiedTime)//Only if it is newer
                            UpdateContact(r, false);
                        if (updatedItem.Any(x => Util.GetRessId(x) == r.ResourceId))
                            UpdateContact(r, true);
                    }
                    else
                        AddContact(r);
                }
                ContactExist(null);
                #region ProcessInBLocks
                if (usersContactsToCreate[resource.RessID].Count > 0)
                {
                    foreach (KeyValuePair<int, ItemCollection> pairs in usersContactsToCreate[resource.RessID])
                    {
                        try
                        {
                            service.CreateItem(pairs.Value);
                        }catch(Exception)
                        {
                            foreach(Contact con in pairs.Value)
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
                    usersContactsToCreate[resource.RessID].Clear();
                    alreadyLoadedContacts = false;
                    ContactExist(null);
                    ContactExist(null);
                }
                #endregion
                stp1123.Stop();
                var s1123 = stp1123.Elapsed.ToString() + " - Add contacts";
                Console.WriteLine(s1123);
                #endregion
            }
            stp1.Stop();
            Console.WriteLine(stp1.Elapsed.ToString());
        }


        #endregion
        public static DateTime ToMinimumSQLServerDateTime(this DateTime date)
        {
            DateTime minimumSQLServerDateTime = new DateTime(1900, 01, 01, 0, 0, 0);
            return minimumSQLServerDateTime > date ? minimumSQLServerDateTime : date;
        }
    }
}
