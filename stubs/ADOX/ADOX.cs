/*
 * Stand-in for the ADOX and ADODB COM libraries of the Jet engine, which are not to be had here.
 * It holds only the members that FennoRel's AccessHelper calls. A connection opens the database
 * named by DATA SOURCE, and each database keeps its catalog (tables, their Jet OLEDB provider
 * properties and columns) in memory for as long as the process runs; no Jet file is read or
 * written, and SQL is not executed. The interop interfaces Columns, Properties and Property come
 * from 001_FennoRel/src/ADOX/ADOX.cs, which this project compiles by link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace ADODB
{
    public class Connection
    {
        private static readonly Dictionary<string, ADOX.Tables> databases = new Dictionary<string, ADOX.Tables>(StringComparer.OrdinalIgnoreCase);

        internal ADOX.Tables Tables { get; set; }

        /// <summary>
        /// Unlike ADODB, this stub ignores the user id, password and options and never fails for a
        /// missing file: a data source not seen before gets a new, empty table list, where ADODB
        /// reports that the file cannot be found.
        /// </summary>
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            Tables = OpenDatabase(ConnectionString, false);
        }

        internal static ADOX.Tables OpenDatabase(string connectionString, bool create)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            string dataSource = (string)builder["DATA SOURCE"];

            lock (databases)
            {
                if (create || !databases.ContainsKey(dataSource))
                    databases[dataSource] = new ADOX.Tables();

                return databases[dataSource];
            }
        }

        public void Execute(string CommandText, out object RecordsAffected, int Options)
        {
            throw new NotSupportedException("The Jet engine is not available to run: " + CommandText);
        }

        public void Close()
        {
            Tables = null;
        }
    }
}

namespace ADOX
{
    public interface _Collection : IEnumerable
    {
        void Refresh();
    }

    public enum DataTypeEnum
    {
        adSmallInt = 2,
        adInteger = 3,
        adUnsignedTinyInt = 17,
        adUnsignedSmallInt = 18,
        adUnsignedInt = 19,
        adBigInt = 20
    }

    public class Catalog
    {
        private ADODB.Connection activeConnection;

        public object ActiveConnection
        {
            get { return activeConnection; }
            set { activeConnection = (ADODB.Connection)value; }
        }

        public Tables Tables
        {
            get { return activeConnection.Tables; }
        }

        public object Create(string ConnectString)
        {
            ADODB.Connection connection = new ADODB.Connection();
            connection.Tables = ADODB.Connection.OpenDatabase(ConnectString, true);
            activeConnection = connection;
            return connection;
        }
    }

    public class Tables : _Collection
    {
        private readonly List<Table> tables = new List<Table>();

        /// <summary>
        /// This stub looks tables up by name only; the index is cast to string, so a numeric
        /// position throws, where ADOX also accepts an ordinal.
        /// </summary>
        public Table this[object Item]
        {
            get
            {
                Table table = tables.Find(t => string.Equals(t.Name, (string)Item, StringComparison.OrdinalIgnoreCase));
                if (table == null)
                    throw new ArgumentException("Item cannot be found in the collection: " + Item);

                return table;
            }
        }

        public void Append(object Item)
        {
            Table table = (Table)Item;
            if (tables.Exists(t => string.Equals(t.Name, table.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Table already exists: " + table.Name);

            tables.Add(table);
        }

        public void Delete(object Item)
        {
            tables.Remove(this[Item]);
        }

        public void Refresh()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return tables.ToArray().GetEnumerator();
        }
    }

    public class Table
    {
        private static readonly string[] providerProperties =
        {
            "Jet OLEDB:Remote Table Name", "Jet OLEDB:Link Provider String", "Jet OLEDB:Create Link", "Jet OLEDB:Table Hidden In Access"
        };

        private readonly TableProperties properties = new TableProperties();
        private readonly TableColumns columns = new TableColumns();
        private Catalog parentCatalog;

        public string Name { get; set; }

        public Catalog ParentCatalog
        {
            get { return parentCatalog; }
            set
            {
                parentCatalog = value;
                // Only these four provider properties exist here, and each starts with a null
                // value; the Jet provider exposes more table properties than these.
                foreach (string name in providerProperties)
                {
                    if (!properties.Items.ContainsKey(name))
                        properties.Items[name] = new TableProperty();
                }
            }
        }

        public Properties Properties
        {
            get { return properties; }
        }

        public Columns Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// LINK for a table appended with Jet OLEDB:Create Link set, TABLE otherwise.
        /// </summary>
        public string Type
        {
            get
            {
                TableProperty createLink;
                return properties.Items.TryGetValue("Jet OLEDB:Create Link", out createLink) && true.Equals(createLink.Value) ? "LINK" : "TABLE";
            }
        }
    }

    public class Column
    {
        public string Name { get; set; }
        public DataTypeEnum Type { get; set; }
    }

    internal class TableProperty : Property
    {
        public object Value { get; set; }
    }

    internal class TableProperties : Properties
    {
        internal readonly Dictionary<string, TableProperty> Items = new Dictionary<string, TableProperty>();

        public Property this[object Item]
        {
            get
            {
                TableProperty property;
                if (!Items.TryGetValue((string)Item, out property))
                    throw new ArgumentException("Item cannot be found in the collection: " + Item);

                return property;
            }
        }

        public void Refresh()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return Items.Values.GetEnumerator();
        }
    }

    internal class TableColumns : Columns
    {
        private readonly List<Column> columns = new List<Column>();

        public void Refresh()
        {
        }

        /// <summary>
        /// No column can be added in this stub, so every table enumerates no columns, where ADOX
        /// lists the columns of the table.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return columns.GetEnumerator();
        }
    }
}
