/*
 * Moves tables between one Jet database file and SQL Server. The constructor opens or creates the
 * file through an ADODB connection, which an ADOX catalog shares. Linking, hiding and deleting go
 * through that catalog, while copies and ad-hoc commands open their own OleDb connections to the
 * same path. A copy to Access links the server table under a temporary name and then selects it
 * into a local table. A copy to SQL Server streams a Jet reader into SqlBulkCopy after creating or
 * truncating the destination. Dispose closes only the shared ADODB connection.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using FennoRel.SQL;
using System.IO;
using log4net;

namespace FennoRel.Access
{
    public class AccessHelper : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AccessHelper));

        /// <summary>
        /// The catalog's ActiveConnection is always this connection, so every ADOX change goes
        /// through it.
        /// </summary>
        ADODB.Connection _connection;
        ADOX.Catalog _catalog;
        /// <summary>
        /// Kept for the separate OleDb connections that the copy and command methods open on the
        /// file.
        /// </summary>
        string _filename;

        public AccessHelper(string filename)
            : this(filename, false)
        {
        }

        /// <summary>
        /// With create false, a missing file throws FileNotFoundException before any COM work. With
        /// create true, Catalog.Create makes a new database, and the catalog's own connection then
        /// replaces the one made above.
        /// </summary>
        public AccessHelper(string filename, bool create)
        {
            if (!File.Exists(filename) && !create)
                throw new FileNotFoundException(filename);

            _connection = new ADODB.Connection();
            _catalog = new ADOX.Catalog();

            if (create)
            {
                _catalog.Create(string.Format(
                    "PROVIDER=Microsoft.Jet.OLEDB.4.0;" +
                    "DATA SOURCE={0};", filename));

                _connection = (ADODB.Connection)_catalog.ActiveConnection;
            }
            else
            {
                _connection.Open(string.Format(
                    "PROVIDER=Microsoft.Jet.OLEDB.4.0;" +
                    "DATA SOURCE={0};", filename), "", "", 0);

                // Binding the catalog to the open connection is what lets Tables, Append and
                // Delete act on this file.
                _catalog.ActiveConnection = _connection;
            }

            _filename = filename;
        }

        public void LinkTable(string connectionString, string tableName, bool hideTable)
        {
            LinkTable(connectionString, tableName, tableName, false, hideTable);
        }

        public void LinkTable(string connectionString, string remoteTableName, string localTableName, bool isView, bool hideTable)
        {
            ADOX.Table t = new ADOX.Table();
            t.Name = localTableName;

            // ParentCatalog is set first because the Jet OLEDB provider properties below exist
            // only on a table bound to a catalog.
            t.ParentCatalog = _catalog;
            t.Properties["Jet OLEDB:Remote Table Name"].Value = remoteTableName;
            t.Properties["Jet OLEDB:Link Provider String"].Value = "ODBC;" + SQLConnectionStringToAccess(connectionString);
            t.Properties["Jet OLEDB:Create Link"].Value = true;
            t.Properties["Jet OLEDB:Table Hidden In Access"].Value = hideTable;
            _catalog.Tables.Append(t);

            // A view is given a primary key over every integer-typed column. For example, view V
            // with Id int, Name varchar and GroupId smallint gets ALTER TABLE [V] ADD CONSTRAINT
            // [pk_view_V] PRIMARY KEY ([Id],[GroupId]). Refresh reads the linked columns after
            // Append.
            if(isView)
            {
                t.Columns.Refresh();

                StringBuilder sbPrimaryKey = new StringBuilder();
                sbPrimaryKey.Append("ALTER TABLE [" + t.Name + "] ADD CONSTRAINT [pk_view_" + t.Name + "] PRIMARY KEY (");

                bool first = true;
                // Stays true when no integer column exists; then no statement runs and the view is
                // linked without a key.
                bool noKeyColumn = true;
                foreach (ADOX.Column c in t.Columns)
                {
                    if (c.Type == ADOX.DataTypeEnum.adBigInt || c.Type == ADOX.DataTypeEnum.adInteger || c.Type == ADOX.DataTypeEnum.adSmallInt ||
                        c.Type == ADOX.DataTypeEnum.adUnsignedInt || c.Type == ADOX.DataTypeEnum.adUnsignedSmallInt || c.Type == ADOX.DataTypeEnum.adUnsignedTinyInt)
                    {
                        if (!first)
                        {
                            sbPrimaryKey.Append(",");
                        }
                        else
                        {
                            first = false;
                            noKeyColumn = false;
                        }

                        sbPrimaryKey.Append("[" + c.Name + "]");
                    }
                }
                sbPrimaryKey.Append(")");

                if (!noKeyColumn)
                {
                    object recordsAffected;
                    this._connection.Execute(sbPrimaryKey.ToString(), out recordsAffected, 0);
                }
            }
        }

        /// <summary>
        /// Hides tables in catalog order and returns false at the first failure; tables hidden
        /// before it stay hidden.
        /// </summary>
        public bool HideAllTables()
        {
            bool ok;

            foreach (ADOX.Table t in this._catalog.Tables)
            {
                ok = this.HideTable(t.Name);

                if (!ok)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any exception, such as an unknown table name, becomes false.
        /// </summary>
        public bool HideTable(string tableName)
        {
            try
            {
                ADOX.Table t = this._catalog.Tables[tableName];
                t.Properties["Jet OLEDB:Table Hidden In Access"].Value = true;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void DeleteTable(string tableName)
        {
            _catalog.Tables.Delete(tableName);
        }

        public void CopyTableToSQLServer(SqlConnection targetServer, string TableName)
        {
            CopyTableToSQLServer(targetServer, TableName, TableName,false);
        }

        public void CopyTableToSQLServer(SqlConnection targetServer, string TableName, bool CreateDestinationTable)
        {
            CopyTableToSQLServer(targetServer, TableName, TableName, CreateDestinationTable);
        }

        /// <summary>
        /// Owns its connection: opens it from the string and disposes it when the copy ends or
        /// throws.
        /// </summary>
        public void CopyTableToSQLServer(string connectionString, string LocalTableName, string RemoteTableName, bool CreateDestinationTable)
        {
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                CopyTableToSQLServer(sqlConnection, LocalTableName, RemoteTableName, CreateDestinationTable);
            }
        }

        /// <summary>
        /// Steps run in this order: name-based column mappings from the catalog, a reader over
        /// SELECT * on a separate OleDb connection, then either a CREATE script from that reader's
        /// schema or a TRUNCATE, and finally the bulk copy of the same reader. Every Access column
        /// must exist under the same name in the destination. A caller's connection is opened if
        /// needed but not closed here.
        /// </summary>
        public void CopyTableToSQLServer(SqlConnection targetServer, string LocalTableName, string RemoteTableName, bool CreateDestinationTable)
        {
            //Open if not open allready
            if (targetServer.State != ConnectionState.Open)
            {
                log.Debug("Opning database connection");
                targetServer.Open();
            }

            //Open database connection
            using (DatabaseHelper dh = new DatabaseHelper(targetServer))
            {
                // targetServer belongs to the caller or to the string overload, so the helper is
                // told not to close it.
                dh.CloseConnectionOnDispose = false;
                using (SqlBulkCopy sbc = new SqlBulkCopy(targetServer))
                {
                    foreach (ADOX.Column c in _catalog.Tables[LocalTableName].Columns)
                        sbc.ColumnMappings.Add(new SqlBulkCopyColumnMapping(c.Name, c.Name));
                    //Create Table Connection
                    using (OleDbConnection connection = new OleDbConnection(
                        "Provider=Microsoft.Jet.OLEDB.4.0;" +
                        "Data Source=" + this._filename))
                    {
                        //Open Table Connection
                        connection.Open();

                        OleDbCommand commandTable = connection.CreateCommand();
                        commandTable.CommandText = "SELECT * FROM [" + LocalTableName + "]";
                        commandTable.CommandTimeout = int.MaxValue;
                        using (OleDbDataReader readerTable = commandTable.ExecuteReader())
                        {
                            //Create destination table schema
                            if (CreateDestinationTable)
                            {
                                log.Debug("Creating destination table");
                                try
                                {
                                    String code = CodeGenerator.ScriptTableCreate(readerTable.GetSchemaTable(), RemoteTableName, dh.GetCollation());

                                    log.DebugFormat("Table code: {0}", code);

                                    dh.RunSQLCode(code, false);
                                }
                                catch (SqlException se)
                                {
                                    log.Fatal("Could not create table: " + RemoteTableName, se);

                                    throw se;
                                }
                            }
                            else
                            {
                                log.DebugFormat("Truncating table {0}", RemoteTableName);
                                // Without CreateDestinationTable the destination must already
                                // exist; its rows are removed so the copy replaces rather than
                                // appends.
                                dh.RunSQLCode("TRUNCATE TABLE " + RemoteTableName, false);
                            }

                            try
                            {
                                log.DebugFormat("Copy table: {0}", RemoteTableName);

                                sbc.BulkCopyTimeout = int.MaxValue;
                                sbc.DestinationTableName = RemoteTableName;
                                sbc.WriteToServer(readerTable);
                            }
                            catch (Exception e)
                            {
                                log.Error(e.Message, e);

                                // The original error stays as the inner exception, and the new
                                // message names both tables.
                                throw new Exception(string.Format("Could not copy table: {0} to: {1}", LocalTableName, RemoteTableName), e);
                            }
                        }
                    }
                }
            }
        }

        public void CopyAllTabelsToSQLServer(string sqlConnectionString)
        {
            CopyAllTabelsToSQLServer(sqlConnectionString, false);
        }

        /// <summary>
        /// Opens one connection that all table copies share and disposes it at the end.
        /// </summary>
        public void CopyAllTabelsToSQLServer(string sqlConnectionString, bool CreateDestinationTable)
        {
            SqlConnectionStringBuilder connetionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);

            using (SqlConnection sqlConnection = new SqlConnection(connetionStringBuilder.ConnectionString))
            {
                sqlConnection.Open();

                CopyAllTabelsToSQLServer(sqlConnection, CreateDestinationTable);
            }
        }

        public void CopyAllTabelsToSQLServer(SqlConnection sqlConnection, bool CreateDestinationTable)
        {
            foreach (ADOX.Table t in _catalog.Tables)
            {
                // ADOX reports TABLE only for local user tables, so links, views and system tables
                // are skipped. Each table keeps its name on the server.
                if (t.Type.ToLower() == "table")
                {
                    CopyTableToSQLServer(sqlConnection, t.Name, CreateDestinationTable);
                }
            }
        }

        /// <summary>
        /// The link gets a name such as TEMP_123456_Orders, SELECT INTO creates and fills
        /// localTableName from it, and then the link is deleted. The link is removed either way;
        /// when the SELECT INTO fails, an exception naming the table follows.
        /// </summary>
        public void CopyTableToAccess(string fromSqlConnectionString, string remoteTableName, string localTableName)
        {
            string tempName = string.Format("TEMP_{0}_{1}", new Random().Next(), localTableName);
            LinkTable(fromSqlConnectionString, remoteTableName, tempName, false, false);

            bool copied = RunSqlCommandOnAccessDatabase(string.Format("SELECT * INTO [{0}] FROM [{1}]", localTableName, tempName));

            DeleteTable(tempName);
            if (!copied)
                throw new Exception(string.Format("Could not copy table: {0}", remoteTableName));
        }

        /// <summary>
        /// Links every table named in the server's AcTables list as hidden and under its server
        /// name; views get the integer-column key. The first failure throws an exception naming
        /// that table, and links made before it remain.
        /// </summary>
        public void LinkAllFennoRelTables(string sqlConnectionString)
        {
            SqlConnectionStringBuilder connetionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);

            using (SqlConnection sqlConnection = new SqlConnection(connetionStringBuilder.ConnectionString))
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandText = "SELECT TblName, IsView FROM AcTables";

                SqlDataReader dataReader = sqlCommand.ExecuteReader();
                while (dataReader.Read())
                {
                    try
                    {
                        LinkTable(connetionStringBuilder.ConnectionString, dataReader.GetString(0), dataReader.GetString(0), dataReader.GetBoolean(1), true);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Could not link table: {0}", dataReader.GetString(0)), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Each call opens a fresh OleDb connection, apart from the ADODB one; any open or execute
        /// exception becomes false.
        /// </summary>
        public bool RunSqlCommandOnAccessDatabase(string command)
        {
            using (OleDbConnection connection = new OleDbConnection(
                        "Provider=Microsoft.Jet.OLEDB.4.0;" +
                        "Data Source=" + this._filename))
            {
                using (OleDbCommand oleCommand = new OleDbCommand(command, connection))
                {
                    try
                    {
                        connection.Open();

                        oleCommand.ExecuteNonQuery();

                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// The returned connection is already open; the caller owns it and must dispose it.
        /// </summary>
        public OleDbConnection CreateConnection()
        {
            OleDbConnection oleConnection = new OleDbConnection(
                        "Provider=Microsoft.Jet.OLEDB.4.0;" +
                        "Data Source=" + this._filename);

            oleConnection.Open();

            return oleConnection;
        }

        /// <summary>
        /// Carries over only server, database, and either user and password or a trusted
        /// connection; other keywords are dropped. For example, Data Source=srv;Initial
        /// Catalog=db;Integrated Security=True becomes Driver={SQL server};Persist Security
        /// Info=False;Trusted_Connection=True;Database=db;Server=srv;AnsiNPW=No. The doubled braces
        /// are string.Format escapes.
        /// </summary>
        public static string SQLConnectionStringToAccess(string sqlConnectionString)
        {
            SqlConnectionStringBuilder connetionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);

            string accessConnectionString = string.Empty;
            if (!connetionStringBuilder.IntegratedSecurity)
            {
                accessConnectionString = string.Format(
                    "Driver={{SQL server}};"
                    + "Persist Security Info=False;"
                    + "UID={0};"
                    + "PWD={1};"
                    + "Database={2};"
                    + "Server={3};"
                    + "AnsiNPW=No", connetionStringBuilder.UserID, connetionStringBuilder.Password, connetionStringBuilder.InitialCatalog, connetionStringBuilder.DataSource);
            }
            else
            {
                accessConnectionString = string.Format(
                    "Driver={{SQL server}};"
                    + "Persist Security Info=False;"
                    + "Trusted_Connection=True;"
                    + "Database={0};"
                    + "Server={1};"
                    + "AnsiNPW=No", connetionStringBuilder.InitialCatalog, connetionStringBuilder.DataSource);
            }

            return accessConnectionString;
        }

        /// <summary>
        /// Close and Dispose do the same thing: only the shared ADODB connection is closed.
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            _connection.Close();
        }
    }
}
