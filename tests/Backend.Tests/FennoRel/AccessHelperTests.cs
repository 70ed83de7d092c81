/*
 * Checks how the Access helper turns an SQL Server connection string into an ODBC string for
 * linked tables. It also checks how the helper links, hides and deletes tables in an Access file
 * created in a temporary folder, and that opening a missing file fails.
 */
using System.IO;
using FennoRel.Access;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class AccessHelperTests
    {
        private const string Server = "Data Source=sql01;Initial Catalog=FennoRel;";

        /// <summary>
        /// An SQL login becomes UID and PWD, and Windows login becomes Trusted_Connection. Data
        /// Source and Initial Catalog become Server and Database, and other keys such as Connect
        /// Timeout are dropped.
        /// </summary>
        [Theory]
        [InlineData(Server + "User ID=fr;Password=p4ss;Connect Timeout=300",
            "Driver={SQL server};Persist Security Info=False;UID=fr;PWD=p4ss;Database=FennoRel;Server=sql01;AnsiNPW=No")]
        [InlineData(Server + "Integrated Security=True",
            "Driver={SQL server};Persist Security Info=False;Trusted_Connection=True;Database=FennoRel;Server=sql01;AnsiNPW=No")]
        public void SQLConnectionStringToAccess_MakesOdbcStringForSqlOrWindowsLogin(string sqlConnectionString, string expected)
        {
            Assert.Equal(expected, AccessHelper.SQLConnectionStringToAccess(sqlConnectionString));
        }

        [Fact]
        public void LinkTable_LinksTableThatCanBeHiddenAndDeleted()
        {
            using (var folder = new TempFolder())
            {
                string file = folder.Combine("frontend.mdb");
                // Passing true creates the file. Without it the constructor expects an existing
                // file, as the last test shows.
                using (var access = new AccessHelper(file, true))
                {
                    access.LinkTable(Server + "Integrated Security=True", "Orders", false);
                    // This overload links dbo.Customers under the name Customers, which is the
                    // name HideTable finds later.
                    access.LinkTable(Server + "Integrated Security=True", "dbo.Customers", "Customers", false, true);

                    // HideTable reports whether a table of that name was there to hide. Invoices
                    // was never linked, and Orders no longer exists once it is deleted, so both
                    // give false.
                    Assert.True(access.HideTable("Orders"));
                    Assert.False(access.HideTable("Invoices"));
                    Assert.True(access.HideAllTables());

                    access.DeleteTable("Orders");

                    Assert.False(access.HideTable("Orders"));
                    Assert.True(access.HideTable("Customers"));
                }
            }
        }

        [Fact]
        public void Constructor_WithoutCreateRequiresExistingFile()
        {
            using (var folder = new TempFolder())
            {
                Assert.Throws<FileNotFoundException>(() => new AccessHelper(folder.Combine("missing.mdb")));
            }
        }
    }
}
