/*
 * Tests the contact sync helpers, the Exchange contact sync step and the LINQ to SQL mapping of
 * the joined data context. The Exchange test works entirely on static state. By reflection it
 * fills the provider's private static fields for the resource, the service, the updated list, the
 * loaded flag and the per-resource existing contacts. Only then does it call the private static
 * ContactExist, so all of that state is in place for the call.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Net;
using System.Reflection;
using Backend.Tests.CalendarSync;
using CalendarSync;
using ContactsSync.Helper;
using ContactsSync.Provider;
using Independentsoft.Exchange;
using Xunit;

namespace Backend.Tests.ContactsSync
{
    public class ContactsSyncTests
    {
        [Fact]
        public void DecryptStringUndoesTheEncryptionAndLeavesPlainTextAlone()
        {
            // Reuses the calendar tests' encryption helper. Plain text that cannot be decrypted is
            // returned unchanged.
            Assert.Equal("secret", Util.DecryptString(TripleDes.Encrypt("secret", "key"), "key"));
            Assert.Equal("plain text", Util.DecryptString("plain text", "key"));
        }

        /// <summary>
        /// A missing property and a non-numeric value both give 0 and do not throw. The unrelated
        /// last-updated property is also added, so the lookup has to pick the right property by
        /// name.
        /// </summary>
        [Theory]
        [InlineData("42", 42)]
        [InlineData(null, 0)]
        [InlineData("abc", 0)]
        public void GetRessIdReadsTheWbRessIdProperty(string value, int expected)
        {
            var contact = new Contact();
            contact.ExtendedProperties.Add(new ExtendedProperty(Util.wbLastUpdated, "2026-01-01"));
            if (value != null)
                contact.ExtendedProperties.Add(new ExtendedProperty(Util.wbRessIdProp, value));

            Assert.Equal(expected, contact.GetRessId());
        }

        [Fact]
        public void ToMinimumSQLServerDateTimeRaisesDatesBefore1900()
        {
            // Dates before the SQL Server datetime minimum year 1900 are raised to 1 January 1900.
            // Later dates pass through unchanged.
            Assert.Equal(new DateTime(1900, 1, 1), new DateTime(1850, 6, 1).ToMinimumSQLServerDateTime());
            Assert.Equal(new DateTime(2026, 6, 1, 10, 0, 0), new DateTime(2026, 6, 1, 10, 0, 0).ToMinimumSQLServerDateTime());
        }

        [Fact]
        public void ContactSyncSkipsAChangedDistributionListAndKeepsChangedContacts()
        {
            var service = new Service("https://exchange.example/ews/contacts-dl", new NetworkCredential("dl-user", "pw"));
            // A distribution list and a contact are created, and the sync state is taken before
            // both are changed. The next sync from that state therefore reports exactly these two
            // changes.
            ItemId listId = service.CreateItem(new DistributionList(), new StandardFolderId(StandardFolder.Contacts));
            ItemId contactId = service.CreateItem(new Contact { DisplayName = "Ann" });
            string state = service.SyncItems(StandardFolder.Contacts, null, null).State;
            service.UpdateItem(listId, new PropertyCollection { new Property(ItemPropertyPath.Subject, "Team") });
            service.UpdateItem(contactId, new PropertyCollection { new Property(ItemPropertyPath.DisplayName, "Anna") });

            // The resource holds the old state as ContactSyncKey, and the sync has to replace it
            // with a newer one.
            var ress = new Ress { RessID = 9010, ContactSyncKey = state };
            var updated = new List<Contact>();
            SetExchangeField("ress", ress);
            SetExchangeField("service", service);
            SetExchangeField("updatedItems", updated);
            SetExchangeField("alreadyLoadedContacts", true);
            ((Dictionary<int, ItemCollection>)typeof(Exchange).GetField("usersExistingContacts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[9010] = new ItemCollection();

            // The argument is null. With contacts already loaded and an empty existing list for
            // resource 9010, the changed contact lands in the updated list while the changed
            // distribution list is skipped.
            typeof(Exchange).GetMethod("ContactExist", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null });

            Assert.Equal("Anna", updated.Single().DisplayName);
            Assert.NotEqual(state, ress.ContactSyncKey);
        }

        /// <summary>
        /// Sets a private static field of the Exchange contact provider. Static fields keep their
        /// values for later tests in the same process.
        /// </summary>
        private static void SetExchangeField(string name, object value)
        {
            typeof(Exchange).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        [Fact]
        public void JoinedContextMapsTheContactListTableColumnAndFunctions()
        {
            // Only the mapping is read, so no query runs against the connection string.
            MetaModel model = new DataClassesDataContext("Data Source=127.0.0.1;Initial Catalog=wbMaster;Integrated Security=True").Mapping;

            MetaTable contactList = model.GetTable(typeof(CalenderSyncResourceContactList));
            Assert.Equal("dbo.CalenderSyncResourceContactList", contactList.TableName);
            Assert.Equal(15, contactList.RowType.PersistentDataMembers.Count);
            Assert.Equal("ContactSyncKey", model.GetMetaType(typeof(Ress)).PersistentDataMembers.Single(x => x.Name == "ContactSyncKey").MappedName);

            MetaFunction contactListFunction = model.GetFunction(typeof(DataClassesDataContext).GetMethod("GetUserResourceContactList"));
            // GetUserResourceContactList is mapped as a composable function whose result row has a
            // single member, mapped to the ResourceId column.
            Assert.True(contactListFunction.IsComposable);
            Assert.Equal("ResourceId", contactListFunction.ResultRowTypes.Single().PersistentDataMembers.Single().MappedName);

            // Filtering on the 16-parameter count picks one ConversationsAdd method out of all
            // mapped functions. That method maps to dbo.ConversationsAdd.
            MetaFunction conversationsAdd = model.GetFunctions().Single(x => x.Method.Name == "ConversationsAdd" && x.Parameters.Count == 16);
            Assert.Equal("dbo.ConversationsAdd", conversationsAdd.MappedName);
        }
    }
}
