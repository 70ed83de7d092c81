/*
 * Builds an in-memory catalog of a SQL Server database's user tables, views, routines, triggers,
 * user-defined types and table constraints. It then works out which objects reference which and
 * gives each view and routine a dependency level. Objects come either from a DBML file or from a
 * scan of sys.objects, and every candidate name passes the BeforeItemAdd filter first. The full
 * scan loads objects, then triggers, then columns, then constraints, because triggers attach to
 * listed tables and constraints look up loaded columns. Dependency loading recurses into newly
 * found objects and adds them to the shared lists, which are locked during parallel passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Xml;
using System.Data;

namespace FennoRel.SQL.DatabaseScan {
    /// <summary>
    /// Holds the object lists and the helper that creates every command used here. The lists start
    /// empty and only grow; nothing in this class removes from them.
    /// </summary>
    public class Database : DatabaseObject {
        #region Fields

        /// <summary>
        /// A handler that returns false vetoes adding an object with the given name, so subscribers
        /// act as a filter on names.
        /// </summary>
        public delegate bool ItemAddHandler(object sender, String name);
        public event ItemAddHandler BeforeItemAdd;

        /// <summary>
        /// Returns true when no handler is attached, so every name is accepted by default. With
        /// several handlers, invoking the multicast delegate yields only the last handler's result,
        /// so an earlier handler cannot veto on its own.
        /// </summary>
        private bool OnBeforeItemAdd(String name) {
            return BeforeItemAdd == null || BeforeItemAdd(this, name);
        }

        /// <summary>
        /// Returns one row per key column of user-table primary keys, with the index name as
        /// KeyName and index_column_id as Order. The ORDER BY on key_ordinal does not decide the
        /// final order, because the loader regroups the rows per table and sorts them by Order.
        /// </summary>
        private const String SQLPrimaryKeys = @"SELECT obj.name AS [TableName], ind.NAME AS [KeyName], col.NAME AS [ColumnName], ind.filter_definition AS Filter, indcol.index_column_id as [Order], indcol.is_included_column as [Include]
                                                FROM sys.indexes AS ind
                                                INNER JOIN sys.index_columns AS indcol ON ind.[object_id] = indcol.[object_id] AND ind.index_id = indcol.index_id
                                                INNER JOIN sys.COLUMNS AS col ON col.column_id = indcol.column_id AND col.[object_id] = indcol.[object_id]
                                                INNER JOIN sys.objects AS obj ON obj.[object_id] = ind.[object_id]
                                                WHERE is_primary_key = 1 AND obj.is_ms_shipped = 0 AND obj.[type] = 'U'
                                                ORDER BY key_ordinal";

        /// <summary>
        /// Same column shape, for unique indexes that are not primary keys. A filtered index
        /// carries its predicate in Filter; otherwise Filter is NULL.
        /// </summary>
        private const String SQLUnique = @"SELECT obj.name AS [TableName], ind.NAME AS [KeyName], col.NAME AS [ColumnName], ind.filter_definition AS Filter, indcol.index_column_id as [Order], indcol.is_included_column as [Include]
                                           FROM sys.indexes AS ind
                                           INNER JOIN sys.index_columns AS indcol ON ind.[object_id] = indcol.[object_id] AND ind.index_id = indcol.index_id
                                           INNER JOIN sys.COLUMNS AS col ON col.column_id = indcol.column_id AND col.[object_id] = indcol.[object_id]
                                           INNER JOIN sys.objects AS obj ON obj.[object_id] = ind.[object_id]
                                           WHERE is_unique = 1 AND is_primary_key = 0 AND obj.is_ms_shipped = 0 AND obj.[type] = 'U'";

        /// <summary>
        /// Same shape again, for non-unique, non-primary-key indexes on user tables whose
        /// sys.indexes type is 2.
        /// </summary>
        private const String SQLNonClustred = @"SELECT obj.name AS [TableName], ind.NAME AS [KeyName], col.NAME AS [ColumnName], ind.filter_definition AS Filter, indcol.index_column_id as [Order], indcol.is_included_column as [Include]
                                                FROM sys.indexes AS ind
                                                INNER JOIN sys.index_columns AS indcol ON ind.[object_id] = indcol.[object_id] AND ind.index_id = indcol.index_id
                                                INNER JOIN sys.COLUMNS AS col ON col.column_id = indcol.column_id AND col.[object_id] = indcol.[object_id]
                                                INNER JOIN sys.objects AS obj ON obj.[object_id] = ind.[object_id]
                                                WHERE is_unique = 0 AND is_primary_key = 0 AND ind.[type] = 2 AND obj.is_ms_shipped = 0 AND obj.[type] = 'U'";

        /// <summary>
        /// Returns default constraints with their owning table and column names and the definition
        /// text as VALUE. There is no filter on shipped objects here; rows whose table is not in
        /// Tables are dropped when the loader looks the table up.
        /// </summary>
        private const String SQLDefault = @"SELECT OBJECT_NAME(parent_object_id) AS TableName, 
                                            sys.columns.name AS ColumnName, 
                                            sys.default_constraints.name AS KeyName, 
                                            [definition] AS VALUE
                                            FROM sys.default_constraints
                                            INNER JOIN sys.columns ON sys.default_constraints.parent_object_id = sys.columns.object_id AND sys.default_constraints.parent_column_id = sys.columns.column_id";

        /// <summary>
        /// Logger keyed by this type. Each added object and each dependency pass is written at info
        /// level.
        /// </summary>
        log4net.ILog log = log4net.LogManager.GetLogger(typeof(Database)); 

        /// <summary>
        /// Set only by LoadDependenciesForObjects, after every view, function and trigger has been
        /// scanned. When it is true, the two ordering methods skip their own dependency loading.
        /// </summary>
        private bool hasLoadedDependancisForAllObjects;

        /// <summary>
        /// Records whether sp_MSdependencies resolves in this database. It is probed once in the
        /// constructor and gates the first dependency query.
        /// </summary>
        private bool sp_MSdependencies;

        /// <summary>
        /// Records whether sys.dm_sql_referenced_entities resolves. It is probed once in the
        /// constructor and gates the third dependency query.
        /// </summary>
        private bool dm_sql_referenced_entities;

        #endregion

        #region Properties

        /// <summary>
        /// Reads through to the helper, so it reflects whichever helper Connection holds at the
        /// time of the call.
        /// </summary>
        public string ConnectionString {
            get {
                return Connection.SqlConnectionString;
            }
        }

        /// <summary>
        /// Every SqlCommand in this class is created through this helper, so assigning another
        /// helper redirects all later queries.
        /// </summary>
        public DatabaseHelper Connection { get; set; }

        /// <summary>
        /// User tables; this is the list searched when triggers and constraints are attached. Most
        /// lookups match names exactly, but dependency loading matches them case-insensitively.
        /// </summary>
        public List<Table> Tables { get; set; }

        /// <summary>
        /// Stored procedures and functions together. Type holds a sys.objects type code such as P
        /// or IF, and the ordering step filters on that code.
        /// </summary>
        public List<Function> Functions { get; set; }

        /// <summary>
        /// Views are stored where a Table is expected elsewhere, so they share the column and
        /// trigger handling of tables.
        /// </summary>
        public List<View> Views { get; set; }

        /// <summary>
        /// User-defined types, found by the scan or by sp_MSdependencies. They never load columns
        /// and are never scanned for dependencies of their own.
        /// </summary>
        public List<UserDefinedType> UserDefinedTypes { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the helper and probes both dependency sources at once, so constructing an
        /// instance needs a reachable database. A missing source only logs a warning, and its query
        /// is then skipped.
        /// </summary>
        public Database(string connectionString) {
            Tables = new List<Table>();
            Functions = new List<Function>();
            Views = new List<View>();
            UserDefinedTypes = new List<UserDefinedType>();

            // Must be set before the two probes below, because they run through it.
            Connection = new DatabaseHelper(connectionString);

            sp_MSdependencies = SQLObjectExist("sp_MSdependencies");
            dm_sql_referenced_entities = SQLObjectExist("sys.dm_sql_referenced_entities");

            if(!sp_MSdependencies) {
                log.WarnFormat("The dependancy object \"sp_MSdependencies\" does not EXIST!");
            }

            if (!dm_sql_referenced_entities) {
                log.WarnFormat("The dependancy object \"dm_sql_referenced_entities\" does not EXIST!");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads all database objects from a exported DBML file
        /// </summary>
        /// <param name="filename">path to dbml file</param>
        public void LoadDatabaseObjectsFromDBML(String filename) {
            log.InfoFormat("Loading database objects from: {0}", filename);
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);

            // Table elements may also name views. TableAdd checks sys.objects and files each name
            // under Tables or Views.
            XmlNodeList tables = doc.GetElementsByTagName("Table");
            foreach (XmlNode item in tables) {
                // The name is read twice for each node. It is skipped if the handler vetoes it or
                // OBJECT_ID cannot resolve it, so DBML entries for objects that no longer exist
                // are ignored.
                if (OnBeforeItemAdd(GetNameFromDBML(item)) && SQLObjectExist(GetNameFromDBML(item))) {
                    TableAdd(item);
                }
            }

            // Function elements are handled after all tables. Each one's type code is fetched from
            // sys.objects.
            XmlNodeList functions = doc.GetElementsByTagName("Function");
            foreach (XmlNode item in functions) {
                if (OnBeforeItemAdd(GetNameFromDBML(item)) && SQLObjectExist(GetNameFromDBML(item))) {
                    FunctionAdd(item);
                }
            }
        }

        /// <summary>
        /// Adds a database object based on a xml node from a dbml object
        /// </summary>
        /// <param name="xmlNode">DBML xml node</param>
        private void TableAdd(XmlNode xmlNode) {
            // Names that are empty or only whitespace are dropped once trimmed.
            String name = GetNameFromDBML(xmlNode).Trim();
            if (string.IsNullOrEmpty(name)) {
                return;
            }

            // Searches tables and views together by exact name; SingleOrDefault throws if two
            // entries share that name. When the name is found, only that object's columns are
            // reloaded.
            Table table = Tables.Union(Views).AsParallel().SingleOrDefault(x => x.Name == name);
            if (table == null) {
                if (!String.IsNullOrEmpty(name)) {
                    object type;
                    using (SqlCommand comm = Connection.CreateSQLCommand()) {
                        // sys.objects.type is a two-character column, so a one-letter code such as
                        // U comes back padded. The value is trimmed before it is compared.
                        comm.CommandText = "SELECT [type] FROM sys.objects WHERE [name] = @name";
                        comm.Parameters.AddWithValue("@name", name);
                        type = comm.ExecuteScalar();
                    }
                    // When no row matches, the result is null and the method returns without
                    // adding anything.
                    if (string.IsNullOrEmpty((String)type) || String.IsNullOrWhiteSpace((String)type)) {
                        return;
                    }
                    type = ((String)type).Trim();

                    // Only U and V are filed. Any other code, for example a routine named in a
                    // Table element, is ignored.
                    if ((String)type == "U") {
                        table = new Table() { Name = name };
                        table.DependencyLevel = 0;
                        // Columns are loaded before the table is added, so it enters Tables with
                        // its columns already in place.
                        table.LoadColumns(Connection);

                        Tables.Add(table);
                        log.InfoFormat("Added table: {0}", table.Name);
                    } else if ((String)type == "V") {
                        table = new View() { Name = name };
                        table.LoadColumns(Connection);
                        table.DependencyLevel = 0;
                        Views.Add(table as View);

                        log.InfoFormat("Added view: {0}", table.Name);
                    }
                }
            } else {
                table.LoadColumns(Connection);
            }
        }

        /// <summary>
        /// Adds a database object based on a xml node from a dbml object
        /// </summary>
        /// <param name="xmlNode">DBML xml node</param>
        private void FunctionAdd(XmlNode xmlNode) {
            // Unlike TableAdd, an existing entry is left untouched here. The type is stored
            // unchecked, and GetDatabaseObjectType gives an empty string when no object has the
            // name.
            String name = GetNameFromDBML(xmlNode).Trim();
            if (string.IsNullOrEmpty(name)) {
                return;
            }

            // Matches the exact name; a duplicate already in Functions makes SingleOrDefault
            // throw.
            Function function = Functions.AsParallel().SingleOrDefault(x => x.Name == name);
            if (function == null) {
                Functions.Add(new Function() {
                    Name = name,
                    DependencyLevel = 0,
                    Type = GetDatabaseObjectType(name)
                });

                log.InfoFormat("Added function: {0}", name);
            }
        }

        /// <summary>
        /// Loads all default database object if a exported DBML file is not available
        /// All objects wil get the depencie value 0
        /// </summary>
        public void LoadDatabaseObjectsFromDatabase() {
            // Reads every non-shipped table, view, procedure and the three function kinds in one
            // query. Each object starts at DependencyLevel 0, and the ordering methods can raise
            // that later.
            using (SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = "SELECT name, type FROM sys.objects WHERE is_ms_shipped = 0 AND type IN ('U', 'V', 'FN', 'P', 'TF', 'IF')";

                using (SqlDataReader reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        String objName = reader.GetString(0).Trim();

                        // The handler sees the trimmed name. Nothing here checks for an existing
                        // entry, so names already in the lists are added again.
                        if (OnBeforeItemAdd(objName)) {
                            switch (reader.GetString(1).Trim()) {
                                case "U":
                                    Tables.Add(new Table() { Name = objName, DependencyLevel = 0 });
                                    log.InfoFormat("Added table: {0}", objName);
                                    break;
                                case "V":
                                    Views.Add(new View() { Name = objName, DependencyLevel = 0 });
                                    log.InfoFormat("Added view: {0}", objName);
                                    break;
                                // After the IN filter, only FN, P, TF and IF reach this branch.
                                // All of them are stored as Function, with the trimmed code as
                                // Type.
                                default:
                                    Functions.Add(new Function() { Name = objName, Type = reader.GetString(1).Trim(), DependencyLevel = 0 });
                                    log.InfoFormat("Added function: {0}", objName);
                                    break;
                            }
                        }
                    }
                }

                // The same command is reused. The first reader's using block has already closed
                // that reader, so the command can execute again.
                command.CommandText = "SELECT name FROM sys.types WHERE is_user_defined = 1";
                using (SqlDataReader reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        if (OnBeforeItemAdd(reader.GetString(0))) {
                            // Type names are stored as returned, without trimming.
                            UserDefinedTypes.Add(new UserDefinedType() { Name = reader.GetString(0) });
                        }
                    }
                }
            }

            // Triggers attach only to tables and views already in the lists, so this call must
            // follow the scan above.
            LoadTriggers();

            // Tables and views load their columns in parallel through the shared helper. The
            // columns must be in place before the constraint loaders, which look them up with
            // Single.
            Tables.AsParallel().ForAll(x => x.LoadColumns(Connection));
            Views.AsParallel().ForAll(x => x.LoadColumns(Connection));

            // The three index loaders and the defaults loader each query once and attach results
            // to Tables only, so views receive no constraints.
            LoadPrimaryKeyConstraints();
            LoadUniqueConstraints();
            LoadNonClustredConstraints();
            LoadDefaultsConstraints();
        }

        /// <summary>
        /// Collects procedure names from dbo.Rep rows that have a procedure set, are public and
        /// active, and have a ReportEngine of 3 or 1.
        /// </summary>
        public void LoadFennoRelReportStoredProcedures() {
            List<String> storedProcedures = new List<string>();
            using(SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = "SELECT DISTINCT RepStoredProcedure FROM dbo.Rep WHERE RepStoredProcedure IS NOT NULL AND IsPublic = 1 AND IsActive = 1 AND ReportEngine IN (3,1)";
                using(SqlDataReader reader = command.ExecuteReader()) {
                    while(reader.Read()) {
                        // All names are gathered and the reader closed before each name is checked
                        // with its own query below.
                        storedProcedures.Add(reader.GetString(0));
                    }
                }
            }

            // A name is added only if OBJECT_ID resolves it and no function has the same trimmed
            // name, compared case-sensitively. The stored name keeps its original spacing, and the
            // BeforeItemAdd handler is not consulted.
            foreach(var sp in storedProcedures.Where(x => SQLObjectExist(x) && Functions.SingleOrDefault(y => y.Name == x.Trim()) == null)) {
                Functions.Add(new Function() {
                    Name = sp,
                    Type = "P",
                    DependencyLevel = 0
                });
            }
        }

        /// <summary>
        /// Attaches each trigger to its parent table or view, matched by exact name. Triggers on
        /// objects not in the lists, or vetoed by the handler, are skipped. The return value counts
        /// the triggers attached.
        /// </summary>
        public int LoadTriggers() {
            int noOfTriggers = 0;
            using(SqlCommand command = Connection.CreateSQLCommand()) {
                // Reads from the sysobjects compatibility view. OBJECT_NAME resolves both the
                // parent name and the trigger name from their ids.
                command.CommandText = "SELECT OBJECT_NAME(parent_obj) AS TableName, OBJECT_NAME(id) AS TriggerName, id AS TriggerId FROM sysobjects WHERE OBJECTPROPERTY(id, 'IsTrigger') =1 ";
                using(SqlDataReader reader = command.ExecuteReader()) {
                    while(reader.Read()) {
                        // Searches tables and views together. A name listed twice makes
                        // SingleOrDefault throw.
                        var table = Tables.Union(Views).SingleOrDefault(x => x.Name == reader["TableName"] as string);
                        if (table != null && OnBeforeItemAdd((reader["TriggerName"] as String).Trim())) {
                            Trigger trigger = new Trigger();
                            trigger.Name = (String)reader["TriggerName"];
                            // The id column is an int, so it is cast directly to Int32.
                            trigger.ObjectId = (Int32)reader["TriggerId"];
                            trigger.DependencyLevel = 0;
                            trigger.ParentTable = table;

                            table.Triggers.Add(trigger);
                            log.InfoFormat("Added trigger: {0}", trigger.Name);
                            noOfTriggers++;
                        }
                    }
                }
            }

            return noOfTriggers;
        }

        #region LoadConstraints

        /// <summary>
        /// Attaches primary keys to loaded tables: one constraint object per key name, with its
        /// columns appended in index column order.
        /// </summary>
        public void LoadPrimaryKeyConstraints() {
            using(SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = SQLPrimaryKeys;

                using(SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                    using(DataTable objects = new DataTable()) {
                        // Every row is buffered into the DataTable before the parallel pass, so no
                        // reader is open while the workers run.
                        adapter.Fill(objects);

                        // Rows are grouped per table, so each table's rows run in order on one
                        // worker while different tables run concurrently. For example, rows (T1,
                        // PK_T1, B, Order 2) and (T1, PK_T1, A, Order 1) produce PK_T1 with
                        // columns A, then B.
                        objects.Rows.Cast<DataRow>().AsParallel().GroupBy(x => x["TableName"]).ForAll(tableRows => {
                            foreach(DataRow row in tableRows.OrderBy(x => (int)x["Order"])) {
                                string tableName = (String)row["TableName"];
                                string columnName = (String)row["ColumnName"];
                                string keyName = (String)row["KeyName"];
                                // DBNull.ToString() returns an empty string, so a key without a
                                // filter gets an empty FilterDefinition.
                                string filterDefinition = row["Filter"].ToString();
                                bool isInclude = (Boolean)row["Include"];

                                // The handler is asked once per row, with the table name rather
                                // than the key name.
                                if (OnBeforeItemAdd(tableName)) {
                                    var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                    if (table != null) {
                                        lock (table.Constraints) {
                                            // The key name is searched among all of this table's
                                            // constraints. The first row of a key creates the
                                            // constraint, and later rows append their columns to
                                            // it.
                                            PrimaryKeyConstraint constraint = (PrimaryKeyConstraint)table.Constraints.SingleOrDefault(x => x.Name == keyName);
                                            if (constraint == null) {
                                                constraint = new PrimaryKeyConstraint();
                                                constraint.Table = table;
                                                constraint.Name = keyName;
                                                constraint.FilterDefinition = filterDefinition;

                                                table.Constraints.Add(constraint);
                                                log.InfoFormat("Added primary key constraint: {0}", keyName);
                                            }

                                            if (isInclude) {
                                                // Single throws if the column is not in
                                                // table.Columns, so LoadColumns must have run for
                                                // this table first.
                                                constraint.Includes.Add(table.Columns.Single(x => x.Name == columnName));
                                            } else {
                                                constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the primary key loader, for unique indexes that are not primary keys. Each
        /// table gets one UniqueConstraint per index name.
        /// </summary>
        public void LoadUniqueConstraints() {
            using(SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = SQLUnique;

                using(SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                    using(DataTable objects = new DataTable()) {
                        adapter.Fill(objects);

                        objects.Rows.Cast<DataRow>().AsParallel().GroupBy(x => x["TableName"]).ForAll(tableRows => {
                            foreach(DataRow row in tableRows.OrderBy(x => (int)x["Order"])) {
                                string tableName = (String)row["TableName"];
                                string columnName = (String)row["ColumnName"];
                                string keyName = (String)row["KeyName"];
                                string filterDefinition = row["Filter"].ToString();
                                bool isInclude = (Boolean)row["Include"];

                                if (OnBeforeItemAdd(tableName)) {
                                    var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                    if (table != null) {
                                        lock (table.Constraints) {
                                            // The constraint is created on its first row, and the
                                            // Filter value of that row is the one kept.
                                            UniqueConstraint constraint = (UniqueConstraint)table.Constraints.SingleOrDefault(x => x.Name == keyName);
                                            if (constraint == null) {
                                                constraint = new UniqueConstraint();
                                                constraint.Table = table;
                                                constraint.Name = keyName;
                                                constraint.FilterDefinition = filterDefinition;

                                                table.Constraints.Add(constraint);
                                                log.InfoFormat("Added unique constraint: {0}", keyName);
                                            }

                                            if (isInclude) {
                                                // Included columns go to Includes and key columns to
                                                // Columns, each in index_column_id order within the
                                                // table's group.
                                                constraint.Includes.Add(table.Columns.Single(x => x.Name == columnName));
                                            } else {
                                                constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same flow again, for non-unique secondary indexes, which are stored as
        /// NonClustredConstraint.
        /// </summary>
        public void LoadNonClustredConstraints() {
            using(SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = SQLNonClustred;

                using(SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                    using(DataTable objects = new DataTable()) {
                        adapter.Fill(objects);

                        objects.Rows.Cast<DataRow>().AsParallel().GroupBy(x => x["TableName"]).ForAll(tableRows => {
                            foreach(DataRow row in tableRows.OrderBy(x => (int)x["Order"])) {
                                string tableName = (String)row["TableName"];
                                string columnName = (String)row["ColumnName"];
                                string keyName = (String)row["KeyName"];
                                string filterDefinition = row["Filter"].ToString();
                                bool isInclude = (Boolean)row["Include"];

                                if (OnBeforeItemAdd(tableName)) {
                                    var table = Tables.SingleOrDefault(x => x.Name == tableName);
                                    if (table != null) {
                                        lock (table.Constraints) {
                                            // As in the other index loaders, the first row for an
                                            // index name creates the constraint and later rows for
                                            // that name extend it.
                                            NonClustredConstraint constraint = (NonClustredConstraint)table.Constraints.SingleOrDefault(x => x.Name == keyName);
                                            if (constraint == null) {
                                                constraint = new NonClustredConstraint();
                                                constraint.Table = table;
                                                constraint.Name = keyName;
                                                constraint.FilterDefinition = filterDefinition;

                                                table.Constraints.Add(constraint);
                                                log.InfoFormat("Added NonClustred constraint: {0}", keyName);
                                            }

                                            if (isInclude) {
                                                constraint.Includes.Add(table.Columns.Single(x => x.Name == columnName));
                                            } else {
                                                constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Adds one DefaultConstraint per row. Each default covers a single column, so the rows
        /// need no grouping and run fully in parallel.
        /// </summary>
        public void LoadDefaultsConstraints() {
            using(SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = SQLDefault;

                using(SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                    using(DataTable objects = new DataTable()) {
                        adapter.Fill(objects);

                        objects.Rows.Cast<DataRow>().AsParallel().ForAll(row => {
                            string tableName = (String)row["TableName"];
                            string columnName = (String)row["ColumnName"];
                            string keyName = (String)row["KeyName"];
                            // VALUE is the stored definition text, kept verbatim.
                            string value = (String)row["VALUE"];

                            if (OnBeforeItemAdd(tableName)) {
                                Table table = Tables.SingleOrDefault(x => x.Name == tableName);
                                if (table != null) {
                                    // Rows for one table may run on different workers, so this
                                    // lock guards the shared constraint list.
                                    lock(table.Constraints) {
                                        // There is no existing-name check, so running this loader
                                        // twice adds each default twice.
                                        DefaultConstraint constraint = new DefaultConstraint();
                                        constraint.Table = table;
                                        constraint.Name = keyName;
                                        constraint.Value = value;

                                        table.Constraints.Add(constraint);

                                        constraint.Columns.Add(table.Columns.Single(x => x.Name == columnName));


                                        log.InfoFormat("Added default constraint: {0}", keyName);
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }
        #endregion

        #region Dependacy Load
        /// <summary>
        /// Scans the dependencies of every view, function and trigger in parallel, then assigns
        /// dependency levels. The ToArray snapshot is taken first because LoadDependenciesForObject
        /// adds to Views and Functions during the pass; objects added that way are scanned by its
        /// own recursion, not by this loop.
        /// </summary>
        public void LoadDependenciesForObjects() {
            // Union drops repeats before the snapshot is taken.
            Views.Cast<DatabaseObject>().Union(Functions).Union(GetAllTriggers()).ToArray().AsParallel().ForAll(x => {
                LoadDependenciesForObject(x);
            });

            OrderDependanciesForInlineFunctionsAndViews();
            // Set last, after ordering, so later ordering calls skip reloading.
            hasLoadedDependancisForAllObjects = true;
        }

        /// <summary>
        /// Records in item.Dependancys what the object references, drawing on up to three sources
        /// and creating list entries for referenced objects not yet known. New tables and views
        /// then load their columns, and new views and functions are scanned recursively. Each name
        /// is created at most once per list, so the recursion stops when nothing new appears.
        /// </summary>
        public void LoadDependenciesForObject(DatabaseObject item) {
            log.InfoFormat("Loading dependancies for: {0}", item.Name);

            // Holds only the objects created during this call; objects that already existed are
            // linked but not rescanned.
            var loadedItems = new List<DatabaseObject>();

            using(SqlCommand command = Connection.CreateSQLCommand()) {
                // The name parameter is added once and shared by all three queries run on this
                // command.
                command.Parameters.AddWithValue("@name", item.Name);

                #region Load via sp_MSdependencies
                if (sp_MSdependencies) {
                    command.CommandText = "EXEC sp_MSdependencies @Name, NULL, 1053183";
                    using(SqlDataReader reader = command.ExecuteReader()) {
                        do {
                            // The procedure can return several result sets. Each set is classified
                            // by the name of its second column; sets with any other column name
                            // are skipped without being read.
                            String fieldName = reader.GetName(1);
                            if(fieldName.Equals("oUDDTName", StringComparison.InvariantCultureIgnoreCase)) {

                                while(reader.Read()) {
                                    // Type names are trimmed and matched case-insensitively. A new
                                    // type is added under the lock, because other workers may be
                                    // adding at the same time.
                                    String objName = reader.GetString(1).Trim();
                                    if (OnBeforeItemAdd(objName)) {
                                        lock(UserDefinedTypes) {
                                            UserDefinedType uddt = UserDefinedTypes.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                            if(uddt == null) {
                                                uddt = new UserDefinedType() { Name = objName };
                                                UserDefinedTypes.Add(uddt);
                                                loadedItems.Add(uddt);
                                            }
                                        }
                                    }
                                }

                            } else if(fieldName.Equals("oObjName", StringComparison.InvariantCultureIgnoreCase)) {
                                while(reader.Read()) {
                                    // Column 0 is a numeric kind: 1 or 16 become functions, 4
                                    // views and 8 tables. Any other value throws, and the
                                    // exception ends the whole parallel pass.
                                    int typeId = reader.GetInt32(0);
                                    string objName = reader.GetString(1);

                                    DatabaseObject dbObject = null;
                                    if (OnBeforeItemAdd(objName)) {
                                        switch (typeId) {
                                            case 1:
                                            case 16:
                                                lock(Functions) {
                                                    dbObject = Functions.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                                    if(dbObject == null) {
                                                        // This result set gives only the numeric kind, so
                                                        // the function's type code comes from a separate
                                                        // sys.objects lookup.
                                                        dbObject = new Function() { Name = objName, Type = GetDatabaseObjectType(objName) };
                                                        Functions.Add(dbObject as Function);
                                                        loadedItems.Add(dbObject);
                                                    }
                                                }
                                                break;
                                            case 4:
                                                lock(Views) {
                                                    dbObject = Views.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                                    if(dbObject == null) {
                                                        dbObject = new View() { Name = objName };
                                                        Views.Add(dbObject as View);
                                                        loadedItems.Add(dbObject);
                                                    }
                                                }
                                                break;
                                            case 8:
                                                lock(Tables) {
                                                    dbObject = Tables.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                                    if(dbObject == null) {
                                                        dbObject = new Table() { Name = objName };
                                                        Tables.Add(dbObject as Table);
                                                        loadedItems.Add(dbObject);
                                                    }
                                                }
                                                break;
                                            default:
                                                throw new NotImplementedException(String.Format("Not implemented type id: {0}", typeId));
                                        }
                                    }

                                    // A vetoed name leaves dbObject null and adds no link.
                                    // Existing objects are linked just as new ones are.
                                    if (dbObject != null) {
                                        item.Dependancys.Add(dbObject);
                                    }
                                }
                            }
                        } while(reader.NextResult());
                    }
                }
                #endregion

                #region Load via sys.dm_sql_referenced_entities
                // Runs whether or not either probe succeeded. It matches the referencing object by
                // name only, so same-named objects in different schemas all contribute rows.
                // References with no resolved id drop out of the inner join.
                command.CommandText = @"SELECT DISTINCT referenced_entity_name AS Name, N.type AS Type
                                    FROM sys.all_objects as O 
                                    INNER JOIN sys.sql_expression_dependencies as SED 
                                    ON O.OBJECT_ID=SED.REFERENCING_ID 
                                    INNER JOIN sys.all_objects AS N
                                    ON N.object_id = SED.referenced_id
                                    WHERE O.name = @name";

                using (SqlDataReader reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        string objName = reader.GetString(0).Trim();
                        string type = reader.GetString(1).Trim();

                        DatabaseObject dbObject = null;
                        if (OnBeforeItemAdd(objName)) {
                            // Codes other than U, V, P, TF, FN and IF are ignored, so those
                            // references add no link.
                            switch (type) {
                                case "U":
                                    lock(Tables) {
                                        dbObject = Tables.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                        if(dbObject == null) {
                                            dbObject = new Table() { Name = objName };
                                            Tables.Add(dbObject as Table);
                                            loadedItems.Add(dbObject);
                                        }
                                    }
                                    break;
                                case "V":
                                    lock(Views) {
                                        dbObject = Views.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                        if(dbObject == null) {
                                            dbObject = new View() { Name = objName };
                                            Views.Add(dbObject as View);
                                            loadedItems.Add(dbObject);
                                        }
                                    }
                                    break;
                                case "P":
                                case "TF":
                                case "FN":
                                case "IF":
                                    lock(Functions) {
                                        dbObject = Functions.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                        if(dbObject == null) {
                                            // The trimmed code from this row becomes Type, so no
                                            // extra lookup is needed here.
                                            dbObject = new Function() { Name = objName, Type = type };
                                            Functions.Add(dbObject as Function);
                                            loadedItems.Add(dbObject);
                                        } 
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        if (dbObject != null) {
                            item.Dependancys.Add(dbObject);
                        }
                    }
                }
                
                // This third source runs only when the constructor's probe found
                // sys.dm_sql_referenced_entities.
                if(dm_sql_referenced_entities) {

                    // Prefixes dbo., so only objects in that schema are resolved. An error inside
                    // the TRY, such as an unresolvable name, is caught by the empty CATCH and
                    // produces no rows.
                    command.CommandText = @"DECLARE @entityName NVARCHAR(517) = N'dbo.' + @name;
                                                          BEGIN TRY
	                                                      SELECT referenced_entity_name, type FROM sys.dm_sql_referenced_entities(@entityName,'OBJECT')
	                                                      INNER JOIN sys.objects ON object_id = OBJECT_ID(referenced_entity_name)
                                                          END TRY
                                                          BEGIN CATCH
                                                          END CATCH";

                    // Each referenced name is joined back to sys.objects through OBJECT_ID to
                    // obtain its type code; names that do not resolve drop out.
                    using(SqlDataReader reader = command.ExecuteReader()) {
                        while(reader.Read()) {
                            string objName = reader.GetString(0).Trim();
                            string type = reader.GetString(1).Trim();

                            DatabaseObject dbObject = null;
                            if (OnBeforeItemAdd(objName)) {
                                switch (type) {
                                    case "U":
                                        lock(Tables) {
                                            dbObject = Tables.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                            if(dbObject == null) {
                                                dbObject = new Table() { Name = objName };
                                                Tables.Add(dbObject as Table);
                                                loadedItems.Add(dbObject);
                                            }
                                        }
                                        break;
                                    case "V":
                                        lock(Views) {
                                            dbObject = Views.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                            if(dbObject == null) {
                                                dbObject = new View() { Name = objName };
                                                Views.Add(dbObject as View);
                                                loadedItems.Add(dbObject);
                                            }
                                        }
                                        break;
                                    case "P":
                                    case "TF":
                                    case "FN":
                                    case "IF":
                                        lock(Functions) {
                                            dbObject = Functions.SingleOrDefault(x => x.Name.Equals(objName, StringComparison.InvariantCultureIgnoreCase));
                                            if(dbObject == null) {
                                                dbObject = new Function() { Name = objName, Type = type };
                                                Functions.Add(dbObject as Function);
                                                loadedItems.Add(dbObject);
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }

                            if (dbObject != null) {
                                item.Dependancys.Add(dbObject);
                            }
                        }
                    }
                }
                #endregion
            }

            // {0} is the number of objects created in this call; {1} is the object's total links,
            // which can include repeats across the sources.
            log.InfoFormat("Found Totalt: {1}, New: {0}", loadedItems.Count, item.Dependancys.Count);
            // A View is treated as a Table here, so tables and views both load columns through
            // Table.LoadColumns.
            loadedItems.Where(x => x is Table || x is View).ToList().ForEach(x => (x as Table).LoadColumns(Connection));
            // Exact type tests exclude tables and user-defined types, so only new views and
            // functions are scanned in turn, depth-first on this thread.
            loadedItems.Where(x => x.GetType() != typeof(Table) && x.GetType() != typeof(UserDefinedType)).ToList().ForEach(x => LoadDependenciesForObject(x));
        }

        /// <summary>
        /// Levels views only, by their view dependencies, loading those dependencies first if the
        /// full scan has not run. Each pass gives the current level to every remaining view whose
        /// view dependencies have all left the remaining list, then removes those views. Example:
        /// V2 uses V1 and V3 uses V2, giving levels 0, 1 and 2.
        /// </summary>
        public void OrderViewDependencies() {
            if(!hasLoadedDependancisForAllObjects) {
                Views.ToArray().AsParallel().ForAll(x => {
                    LoadDependenciesForObject(x);
                });
            }

            List<View> sortRemaning = Views.ToList();
            int depLvl = 0;
            while(sortRemaning.Count > 0) {
                log.InfoFormat("Sort view dependancy level: {0}", depLvl);
                List<View> levelItems = new List<View>(); 

                foreach (var item in sortRemaning.ToArray()) {
                    bool allDepsAreDone = true;

                    // Only exact View dependencies block, so tables and functions never delay a
                    // view. A view that lists itself stays blocked and ends in the cycle branch.
                    foreach (var dep in item.Dependancys.Where(x => x.GetType() == typeof(View))) {
                        // Views placed earlier in this same pass are still in the list, so a view
                        // that depends on one of them waits for the next pass.
                        if (sortRemaning.Contains(dep)) {
                            allDepsAreDone = false;
                        }
                    }

                    if (allDepsAreDone) {
                        item.DependencyLevel = depLvl;
                        levelItems.Add(item);
                        log.DebugFormat("Added: {0} To dep level: {1}", item.Name, depLvl);
                    }
                }

                // If nothing qualified, every remaining view shares this level and the loop ends
                // after this pass. A cycle where A uses B and B uses A therefore puts both, and
                // anything still waiting on them, at the same level.
                if(levelItems.Count == 0) {
                    log.Warn("Found circular dependencies");
                    foreach(var item in sortRemaning) {
                        log.WarnFormat("Circular dependacies: {0}", item.Name);
                        item.DependencyLevel = depLvl;
                        levelItems.Add(item);
                    }
                }

                levelItems.ForEach(x => sortRemaning.Remove(x));
                depLvl++;
            }
        }

        /// <summary>
        /// Applies the same levelling to views and all functions together. A dependency blocks only
        /// if it is a View or Function with another name, so self-references are ignored. Without a
        /// prior full scan, only views and IF functions are scanned here; other functions keep
        /// whatever links they already have.
        /// </summary>
        public void OrderDependanciesForInlineFunctionsAndViews() {
            if(!hasLoadedDependancisForAllObjects) {
                Views.ToArray().AsParallel().ForAll(x => {
                    LoadDependenciesForObject(x);
                });

                // Type is compared to IF case-insensitively.
                Functions.Where(x => x.Type.Equals("IF", StringComparison.InvariantCultureIgnoreCase)).ToArray().AsParallel().ForAll(x => {
                    LoadDependenciesForObject(x);
                });
            }

            List<DatabaseObject> sortRemaning = new List<DatabaseObject>();
            sortRemaning.AddRange(Views);
            sortRemaning.AddRange(Functions);

            int depLvl = 0;
            while(sortRemaning.Count > 0) {
                log.InfoFormat("Sort database object dependancy level: {0}", depLvl);
                List<DatabaseObject> levelItems = new List<DatabaseObject>();

                foreach(var dbObject in sortRemaning.ToArray()) {
                    bool allDepsAreDone = true;

                    // Example: F1 has no links, V1 uses F1, and V2 uses V1 and itself. Pass 0
                    // places F1, pass 1 places V1, and pass 2 places V2.
                    foreach(var dep in dbObject.Dependancys.Where(x => (x.GetType() == typeof(View) || x.GetType() == typeof(Function)) && x.Name != dbObject.Name)) {
                        if(sortRemaning.Contains(dep)) {
                            allDepsAreDone = false;
                        }
                    }

                    if(allDepsAreDone) {
                        dbObject.DependencyLevel = depLvl;
                        levelItems.Add(dbObject);
                        log.DebugFormat("Added: {0} To dep level: {1}", dbObject.Name, depLvl);
                    }
                }

                // Cycle fallback: every remaining object shares the current level, and the loop
                // ends.
                if(levelItems.Count == 0) {
                    log.Warn("Found circular dependencies");
                    foreach(var dbObject in sortRemaning) {
                        log.WarnFormat("Circular dependacies: {0}", dbObject.Name);
                        dbObject.DependencyLevel = depLvl;
                        levelItems.Add(dbObject);
                    }
                }

                levelItems.ForEach(x => sortRemaning.Remove(x));
                depLvl++;
            }
        }
        #endregion

        /// <summary>
        /// Writes one count per kind. The trigger count comes from walking every table and view.
        /// </summary>
        public void LogDatabaseSummary() {
            log.InfoFormat("Loaded: {0} tables", Tables.Count);
            log.InfoFormat("Loaded: {0} views", Views.Count);
            log.InfoFormat("Loaded: {0} functions", Functions.Count);
            log.InfoFormat("Loaded: {0} triggers", GetAllTriggers().Count());
            log.InfoFormat("Loaded: {0} user defined types", UserDefinedTypes.Count);
        }

        /// <summary>
        /// Builds a new list of the triggers on all tables and views. Union first drops repeats
        /// between the two lists, using the types' equality.
        /// </summary>
        public IEnumerable<Trigger> GetAllTriggers() {
            List<Trigger> triggers = new List<Trigger>();

            Tables.Union(Views).ToList().ForEach(x => {
                triggers.AddRange(x.Triggers);
            });

            return triggers;
        }

        /// <summary>
        /// Collects constraints from tables only, in table order, into a new list on each call.
        /// </summary>
        public IEnumerable<Constraint> GetAllConstraints() {
            List<Constraint> constraints = new List<Constraint>();

            Tables.ForEach(x => {
                constraints.AddRange(x.Constraints);
            });

            return constraints;
        }

        /// <summary>
        /// Everything except DefaultConstraint, which here means the primary, unique and
        /// non-clustered key constraints.
        /// </summary>
        public IEnumerable<Constraint> GetAllNoneDefaultConstraints() {
            List<Constraint> constraints = new List<Constraint>();

            Tables.ForEach(x => {
                constraints.AddRange(x.Constraints.Where(y => !(y is DefaultConstraint)));
            });

            return constraints;
        }

        /// <summary>
        /// Only DefaultConstraint instances, gathered from every table.
        /// </summary>
        public IEnumerable<Constraint> GetAllDefaultConstraints() {
            List<Constraint> constraints = new List<Constraint>();

            Tables.ForEach(x => {
                constraints.AddRange(x.Constraints.Where(y => y is DefaultConstraint));
            });

            return constraints;
        }

        /// <summary>
        /// OBJECT_ID returns NULL for a name it cannot resolve, which arrives as DBNull; a null
        /// result also counts as missing. Schema-qualified names such as
        /// sys.dm_sql_referenced_entities resolve as well.
        /// </summary>
        public bool SQLObjectExist(String name) {
            using (SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = "SELECT OBJECT_ID(@name)";
                command.Parameters.AddWithValue("@name", name);

                var objectId = command.ExecuteScalar();
                return (objectId != null && objectId != DBNull.Value);
            }
        }

        /// <summary>
        /// Sums the list sizes; triggers are recounted by walking every table and view on each
        /// call.
        /// </summary>
        public int GetDatabaseObjectCount() {
            return Tables.Count + Views.Count + Functions.Count + GetAllTriggers().Count() + UserDefinedTypes.Count;
        }

        /// <summary>
        /// Returns the sys.objects type code of the first row with that exact name, or an empty
        /// string when none matches. The code is returned untrimmed, so a one-letter code keeps its
        /// padding.
        /// </summary>
        public String GetDatabaseObjectType(String name) {
            using (SqlCommand command = Connection.CreateSQLCommand()) {
                command.CommandText = "SELECT [type] FROM sys.objects WHERE [name] = @name";
                command.Parameters.AddWithValue("@name", name);

                var type = command.ExecuteScalar();
                if (string.IsNullOrEmpty(type as string)) {
                    return string.Empty;
                }
                return (String)type;
            }
        }
        #endregion
    }
}
