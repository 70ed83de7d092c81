using System;
using System.Data.Linq.Mapping;
using System.Linq;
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
            Assert.Equal("secret", Util.DecryptString(TripleDes.Encrypt("secret", "key"), "key"));
            Assert.Equal("plain text", Util.DecryptString("plain text", "key"));
        }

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
            Assert.Equal(new DateTime(1900, 1, 1), new DateTime(1850, 6, 1).ToMinimumSQLServerDateTime());
            Assert.Equal(new DateTime(2026, 6, 1, 10, 0, 0), new DateTime(2026, 6, 1, 10, 0, 0).ToMinimumSQLServerDateTime());
        }

        [Fact]
        public void JoinedContextMapsTheContactListTableColumnAndFunctions()
        {
            MetaModel model = new DataClassesDataContext("Data Source=127.0.0.1;Initial Catalog=wbMaster;Integrated Security=True").Mapping;

            MetaTable contactList = model.GetTable(typeof(CalenderSyncResourceContactList));
            Assert.Equal("dbo.CalenderSyncResourceContactList", contactList.TableName);
            Assert.Equal(15, contactList.RowType.PersistentDataMembers.Count);
            Assert.Equal("ContactSyncKey", model.GetMetaType(typeof(Ress)).PersistentDataMembers.Single(x => x.Name == "ContactSyncKey").MappedName);

            MetaFunction contactListFunction = model.GetFunction(typeof(DataClassesDataContext).GetMethod("GetUserResourceContactList"));
            Assert.True(contactListFunction.IsComposable);
            Assert.Equal("ResourceId", contactListFunction.ResultRowTypes.Single().PersistentDataMembers.Single().MappedName);

            MetaFunction conversationsAdd = model.GetFunctions().Single(x => x.Method.Name == "ConversationsAdd" && x.Parameters.Count == 16);
            Assert.Equal("dbo.ConversationsAdd", conversationsAdd.MappedName);
        }
    }
}
