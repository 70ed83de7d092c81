/*
 * Runs administrative T-SQL over one SqlConnection: the wbVersion build table, system variables,
 * backup and restore, creating and dropping databases and logins, server roles and xp_cmdshell.
 * Every command comes from CreateSQLCommand on the shared connection with an effectively unlimited
 * timeout, and scripts given to RunSQLCode or RunSQLCodeScalar are cut into batches at GO. The
 * connection must be open before any query: the string constructor opens it, while the
 * SqlConnection constructor uses the caller's connection as passed and leaves it open on Dispose.
 * Names and text values go into SQL after EscapeIdentifier or EscapeLiteral doubling.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using log4net;
using System.IO;
using System.Linq;

namespace FennoRel.SQL
{
    public class DatabaseHelper : IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof(DatabaseHelper));
        /// <summary>
        /// Matches one whitespace character, GO in any case, optional whitespace and then a
        /// semicolon or newline, so "SELECT 1\nGO\nSELECT 2" splits into "SELECT 1" and "SELECT 2".
        /// A GO at the very start of the text, or a final GO with nothing after it, is not matched.
        /// </summary>
        private static Regex splitGoRegEx = new Regex(@"\s[gG][oO]\s*[;\n]", RegexOptions.Compiled);

        /// <summary>
        /// True by default; the SqlConnection constructor sets it false, so Dispose leaves a
        /// connection owned by the caller untouched.
        /// </summary>
        public bool CloseConnectionOnDispose
        {
            get;
            set;
        }

        /// <summary>
        /// {0} takes the bracket-escaped database name and {1} the quote-escaped file path;
        /// COPY_ONLY keeps this backup out of the server's regular backup sequence.
        /// </summary>
        private const string SQLBackupCommand = "BACKUP DATABASE [{0}] TO DISK = '{1}' WITH COPY_ONLY";
        private SqlConnection sqlConnection;
        /// <summary>
        /// Set only by OpenConnection(string), where it receives the MARS-adjusted string; it stays
        /// empty when the helper wraps an existing connection.
        /// </summary>
        private string sqlConnectionString = string.Empty;

        public string SqlConnectionString
        {
            get { return sqlConnectionString; }
        }

        public SqlConnection SqlConnection
        {
            get
            {
                return sqlConnection;
            }
        }

        public string ServerName
        {
            get
            {
                // Queries the server on every read, so IsInstance and InstanceName each make their
                // own round trip.
                return RunSQLCodeScalar<string>("SELECT @@SERVERNAME");
            }
        }

        public bool IsInstance
        {
            get
            {
                // A named instance such as HOST\SQL1 splits into two parts and gives true; a
                // default instance HOST gives false.
                return this.ServerName.Split('\\').Length > 1;
            }
        }

        public string InstanceName
        {
            get
            {
                // For HOST\SQL1 this returns SQL1, but for a default instance it returns the whole
                // server name, since Last takes the only part.
                return this.ServerName.Split('\\').Last();
            }
        }

        #region Constructors
        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        public DatabaseHelper()
        {
            // No connection exists yet; OpenConnection(string) must run before any query, or
            // CreateSQLCommand throws on the null field.
            CloseConnectionOnDispose = true;
        }

        /// <summary>
        /// Creates a new instance of the class and sets up connection to SQL Server.
        /// </summary>
        /// <param name="sqlConnectionString">Connectionstring</param>
        public DatabaseHelper(string sqlConnectionString)
            : this()
        {
            OpenConnection(sqlConnectionString);
        }

        public DatabaseHelper(SqlConnection sqlConnection)
            : this()
        {
            this.sqlConnection = sqlConnection;
            // The connection is used in whatever state it is passed and is not opened here.
            CloseConnectionOnDispose = false;
        }
        #endregion

        public int GetDatabaseBuildNo()
        {
            // An empty wbVersion table makes MAX return NULL, which arrives as DBNull and fails
            // the cast to int in RunSQLCodeScalar.
            return RunSQLCodeScalar<int>("SELECT MAX(BuildNo) FROM wbVersion");
        }

        public int GetDatabaseBuildPatchNo()
        {
            // Reads the patch number of the row with the highest BuildNo, the same row
            // GetDatabaseBuildNo reports.
            return RunSQLCodeScalar<int>("SELECT BuildPatch FROM wbVersion WHERE BuildNo = (SELECT MAX(BuildNo) FROM wbVersion)");
        }

        public Version GetDatabaseVersion()
        {
            var BuildNo = GetDatabaseBuildNo().ToString();
            // BuildNo is read as decimal digits: the first gives major, the next two minor and the
            // next three build, so 412345 gives 4.12.345 with the patch number as revision. Fewer
            // than six digits makes Substring throw, and digits after the sixth are ignored.
            var major = int.Parse(BuildNo.Substring(0, 1));
            var minor = int.Parse(BuildNo.Substring(1, 2));
            var build = int.Parse(BuildNo.Substring(3, 3));
            var revision = GetDatabaseBuildPatchNo();
            return new Version(major, minor, build, revision);
        }

        public void SetBuildPatch(int BuildNo, int PatchNo)
        {
            // UpdateDate is written from the local clock in the sortable "s" format; a BuildNo
            // with no row updates nothing and raises no error.
            RunSQLCode(string.Format("UPDATE wbVersion set BuildPatch = {1}, UpdateDate = '{2}' WHERE BuildNo = {0}", BuildNo, PatchNo, DateTime.Now.ToString("s")));
        }

        public void AddBuild(int BuildNo)
        {
            // Adds the row with UpdateStatus 1 and the current local time; BuildPatch is left for
            // SetBuildPatch.
            RunSQLCode(string.Format("INSERT INTO wbVersion ( BuildNo, UpdateStatus, OriginalUpdateDate ) VALUES ( {0}, 1, '{1}' )", BuildNo, DateTime.Now.ToString("s")));
        }

        public bool IsProcutionDatabase()
        {
            // Built on the connection directly rather than through CreateSQLCommand, so the
            // default SqlCommand timeout applies; the function must return a non-null bit for the
            // cast to bool.
            using (var command = new SqlCommand("SELECT dbo.IsProductionDatabase()", sqlConnection))
            {
                return (bool)command.ExecuteScalar();
            }
        }

        public bool CloseSystem
        {
            get
            {
                // Reads the 'closesystem' value converted to BIT; a NULL result fails the cast to
                // bool.
                using (var command = new SqlCommand("select CAST(dbo.GetSysVal('closesystem') AS BIT)", sqlConnection))
                {
                    return (bool)command.ExecuteScalar();
                }
            }

            set
            {
                // Writes the text '1' or '0' into SysVariabler, the same table SetSysVariable
                // updates.
                using (var command = new SqlCommand(string.Format("UPDATE SysVariabler SET Vaerdi = '{0}' WHERE VariableNavn='closesystem'", (value? "1":"0")), sqlConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates an bak-file with the name of the current database.
        /// </summary>
        /// <returns>Name of file</returns>
        public string BackupDatabase()
        {
            // Names the file after the database followed by DateTime.Now in the current culture's
            // format, then strips every character invalid in file names, such as the colons of the
            // time. No folder is added, so SQL Server receives a bare file name.
            string fileName = string.Format("{0}{1}.bak", sqlConnection.Database, DateTime.Now.ToString());
            foreach (var item in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(item.ToString(), string.Empty);
            }

            try
            {
                RunSQLCode(string.Format(SQLBackupCommand,
                    EscapeIdentifier(sqlConnection.Database), EscapeLiteral(fileName)));
            }
            catch(Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the message text,
                // without the original as inner exception.
                throw new Exception(string.Format("Could not backup: {0}", ex.Message));
            }
            return fileName;
        }

        public void RestoreDatabase(string databaseName, string filename, bool withMove = false)
        {
            if (!withMove)
            {
                // Without withMove the files go back to the physical paths recorded in the backup.
                RunSQLCode(string.Format("RESTORE DATABASE [{0}] FROM DISK = '{1}'", EscapeIdentifier(databaseName), EscapeLiteral(filename)));
            }
            else
            {
                Dictionary<string, string> entrys = new Dictionary<string, string>();
                using (var command = CreateSQLCommand())
                {
                    command.CommandText = "RESTORE FILELISTONLY FROM DISK = @filename WITH FILE = 1";
                    command.Parameters.AddWithValue("filename", filename);
                    using (var reader = command.ExecuteReader())
                    {
                        // Collects every result set; column 0 is the logical file name and column
                        // 2 its type, where L marks a log file and every other type is placed as a
                        // data file below.
                        do
                        {
                            while (reader.Read())
                            {
                                entrys.Add(reader.GetString(0), reader.GetString(2));
                            }
                        }
                        while (reader.NextResult());
                    }
                }

                string workDir;
                
                // read server default dir
                using (var command = CreateSQLCommand())
                {
                    command.CommandText = @"declare @datadir nvarchar(4000), @logdir nvarchar(4000);
                                                EXEC master.dbo.xp_instance_regread 
                                                    N'HKEY_LOCAL_MACHINE'
                                                    , N'Software\Microsoft\MSSQLServer\MSSQLServer'
                                                    , N'DefaultData'
                                                    , @datadir output;
                                                
                                                IF @datadir IS NULL
                                                BEGIN
                                                EXEC master.dbo.xp_instance_regread 
                                                    N'HKEY_LOCAL_MACHINE'
                                                    , N'Software\Microsoft\MSSQLServer\Setup'
                                                    , N'SQLDataRoot'
                                                    , @datadir output;
                                                END
                                                EXEC master.dbo.xp_instance_regread 
                                                    N'HKEY_LOCAL_MACHINE'
                                                    , N'Software\Microsoft\MSSQLServer\MSSQLServer'
                                                    , N'DefaultLog'
                                                    , @logdir output;
                                                
                                                SELECT @datadir as Data, ISNULL(@logdir,@datadir) as Log;";

                    using (var reader = command.ExecuteReader())
                    {
                        reader.Read(); //single row: data directory and log directory, the log directory is used
                        reader.GetString(0);
                        // The Log column holds DefaultLog or, when that is unset, the data folder,
                        // so all data and log files are moved into this one folder.
                        workDir = reader.GetString(1);
                    }
                }

                //restore databse while running the move command and give the physical files new names 
                using (var command = CreateSQLCommand())
                {
                    command.CommandText =
                        string.Format("RESTORE DATABASE [{0}] FROM  DISK = @filename WITH  FILE = 1, NOUNLOAD,  STATS = 5",
                                    EscapeIdentifier(databaseName));
                    // STATS = 5 makes the server report progress every five percent.
                    command.Parameters.AddWithValue("filename", filename);
                    for (int i = 0; i < entrys.Count; i++)
                    {
                        var item = entrys.ElementAt(i);
                        // A file gets the suffix _i when an earlier entry has the same type: for
                        // data, log, data in that order the files become Db.mdf, Db_log.ldf and
                        // Db_2.mdf.
                        string suffix = entrys.Take(i).Any(x => x.Value == item.Value) ? "_" + i : string.Empty;
                        // Each file adds a MOVE clause with indexed parameters, logicName0 and
                        // logicFile0 and so on, so logical names and target paths need no
                        // escaping.
                        command.CommandText += string.Format(", MOVE @logicName{0} TO @logicFile{0}", i);
                        command.Parameters.AddWithValue(string.Format("logicName{0}", i), item.Key);
                        if (item.Value == "L")
                        {
                            command.Parameters.AddWithValue(string.Format("logicFile{0}", i), Path.Combine(workDir, databaseName + suffix + "_log.ldf"));
                        }
                        else
                        {
                            command.Parameters.AddWithValue(string.Format("logicFile{0}", i), Path.Combine(workDir, databaseName + suffix + ".mdf"));
                        }
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates an bak-file with the name of the current database.
        /// </summary>
        /// <returns>Name of file</returns>
        public string BackupDatabase(string path)
        {
            try
            {
                // Unlike the overload without arguments, the path is used exactly as given and
                // returned unchanged.
                RunSQLCode(string.Format(SQLBackupCommand,
                    EscapeIdentifier(sqlConnection.Database), EscapeLiteral(path)));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Could not backup: {0}", ex.Message));
            }
            return path;
        }

        /// <summary>
        /// Creates a Databse.
        /// </summary>
        /// <param name="name">Name of the Database</param>
        /// <returns></returns>
        public bool CreateDatabase(string name)
        {
            // Uses the collation of the database the connection currently points at.
            return CreateDatabase(name, GetCollation());
        }

        /// <summary>
        /// Creates a new Database.
        /// </summary>
        /// <param name="name">Name of the Database</param>
        /// <param name="collation">Collation</param>
        /// <returns></returns>
        public bool CreateDatabase(string name, string collation)
        {
            log.DebugFormat("Creating database: {0}, Colation {1}", name, collation);
            try
            {
                // Any exception, for example when the name is already taken, is swallowed and
                // reported as false.
                RunSQLCode(string.Format("CREATE DATABASE [{0}] COLLATE {1}", EscapeIdentifier(name), collation));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the current Database.
        /// </summary>
        /// <returns></returns>
        public bool DropDatabase()
        {
            // Targets the database named in the connection's Database property.
            return DropDatabase(this.sqlConnection.Database);
        }

        /// <summary>
        /// Drops a Database with the given name.
        /// </summary>
        /// <param name="name">Name of the database to be dropped.</param>
        /// <returns></returns>
        public bool DropDatabase(string name)
        {
            try
            {
                // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions and rolls back
                // their open transactions so the DROP is not blocked; both statements run in one
                // batch and any failure returns false.
                RunSQLCode(string.Format("ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE DROP DATABASE [{0}]", EscapeIdentifier(name)));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetSysVariable(string name)
        {
            using (var cmd = CreateSQLCommand())
            {
                cmd.CommandText = "select dbo.GetSysVal(@name)";
                cmd.Parameters.AddWithValue("@name", name);
                // ExecuteScalar gives null only when no row comes back; a SQL NULL arrives as
                // DBNull, whose ToString is an empty string.
                var value = cmd.ExecuteScalar();
                if (value != null)
                    return value.ToString();

                return null;
            }
        }

        public void SetSysVariable(string name, string value)
        {
            using (var cmd = CreateSQLCommand())
            {
                cmd.CommandText = "update SysVariabler set Vaerdi = @value where VariableNavn = @name";
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@value", value);
                // A name without a row updates nothing: no row is inserted and no error is raised.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Executes NonQuery with the given SQL String. 
        /// Just Runs once if string do not contain GO.
        /// </summary>
        /// <param name="sqlCode"></param>
        public void RunSQLCode(string sqlCode)
        {
            // The whole script is logged once before splitting; null or empty input runs nothing.
            log.Debug(sqlCode);
            if (!String.IsNullOrEmpty(sqlCode))
            {
                foreach (string commandString in splitGoRegEx.Split(sqlCode))
                {
                    using (SqlCommand cmd = CreateSQLCommand())
                    {
                        // Each batch is trimmed and blank ones are skipped; batches run in order
                        // with no transaction, so an exception stops the rest while earlier
                        // batches stay applied.
                        if (!String.IsNullOrEmpty(commandString.Trim()))
                        {
                            cmd.CommandText = commandString.Trim();
                            log.DebugFormat("Result: {0}", cmd.ExecuteNonQuery());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Just runs query once.
        /// </summary>
        /// <param name="sqlCode"></param>
        /// <param name="acceptGo"></param>
        public void RunSQLCode(string sqlCode, bool acceptGo)
        {
            // With acceptGo false the text goes to the server as one command, so any GO in it is
            // sent as written.
            if (acceptGo)
            {
                RunSQLCode(sqlCode);
            }
            else
            {
                log.Debug(sqlCode);
                using (SqlCommand cmd = CreateSQLCommand())
                {
                    cmd.CommandText = sqlCode;
                    log.DebugFormat("Result: {0}", cmd.ExecuteNonQuery());
                }
            }
        }

        /// <summary>
        /// Runs the code as RunSQLCode(sqlCode, acceptGo) does. With throwException false a
        /// SqlException is logged and not thrown.
        /// </summary>
        public void RunSQLCode(string sqlCode, bool acceptGo = true, bool throwException = true)
        {
            // Calls with one or two arguments bind to the overloads above, which need no default
            // values, so this one runs only when throwException is passed. Only SqlException is
            // caught; other exceptions always propagate.
            try
            {
                RunSQLCode(sqlCode, acceptGo);
            }
            catch (SqlException ex)
            {
                if (throwException)
                    throw;

                // LogSqlExecptionErrors writes only errors above severity 10.
                LogSqlExecptionErrors(ex, log);
            }
        }

        /// <summary>
        /// Executes Scalar with the given SQL string.
        /// </summary>
        /// <param name="sqlCode"></param>
        public object RunSQLCodeScalar(string sqlCode)
        {
            object result = null;

            // Every batch runs but only the last batch's scalar is returned; unlike RunSQLCode,
            // batches are not trimmed or skipped, and a null sqlCode makes Regex.Split throw.
            foreach (string commandString in splitGoRegEx.Split(sqlCode))
            {
                using (SqlCommand cmd = CreateSQLCommand())
                {
                    cmd.CommandText = commandString;
                    result = cmd.ExecuteScalar();
                }
            }
            return result;
        }

        /// <summary>
        /// Executes Scalar with the given SQL string.
        /// </summary>
        /// <param name="sqlCode"></param>
        /// <typeparam name="t">Cast value (return) to</typeparam>
        public t RunSQLCodeScalar<t>(string sqlCode)
        {
            object result = null;

            foreach (string commandString in splitGoRegEx.Split(sqlCode))
            {
                using (SqlCommand cmd = CreateSQLCommand())
                {
                    cmd.CommandText = commandString;
                    result = cmd.ExecuteScalar();
                }
            }
            // The cast unboxes, so the value must be exactly t: a bigint result read as int, or
            // DBNull for a value type, throws InvalidCastException.
            return (t)result;
        }

        /// <summary>
        /// Executes stored procedure if it exists.
        /// </summary>
        /// <param name="name">name of the procedure</param>
        public int ExecuteStoredProcedureIfExist(string name)
        {
            // Returns 0 both when the procedure is missing and when it runs and reports zero rows.
            if(this.SQLObjectExist(name, ObjectType.P))
            {
                return this.ExecuteStoredProcedure(name);
            }

            return 0;
        }

        /// <summary>
        /// Executes stored procedure.
        /// </summary>
        /// <param name="name">name of the procedure</param>
        public int ExecuteStoredProcedure(string name)
        {
            using (SqlCommand cmd = CreateSQLCommand())
            {
                log.DebugFormat("Executing: {0}", name);
                cmd.CommandText = name;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // ExecuteNonQuery returns rows affected, or -1 when the procedure sets NOCOUNT ON.
                var result = cmd.ExecuteNonQuery();
                log.DebugFormat("Result: {0}", result);
                return result;
            }
        }

        /// <summary>
        /// Creates sqlCommand and set timeout to max.
        /// </summary>
        /// <returns></returns>
        public SqlCommand CreateSQLCommand()
        {
            // Requires sqlConnection to be set; Int32.MaxValue seconds lets long work such as
            // backup and restore run without timing out.
            SqlCommand newSQLCommand = this.sqlConnection.CreateCommand();
            newSQLCommand.CommandTimeout = Int32.MaxValue;
            return newSQLCommand;
        }

        /// <summary>
        /// Returns true or false if user is member of roleName.
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool IsInServerRole(string roleName)
        {
            // IS_SRVROLEMEMBER returns 1 for a member, 0 otherwise and NULL for an unknown role or
            // login; NULL becomes DBNull and fails the cast.
            return this.RunSQLCodeScalar<int>(String.Format("SELECT IS_SRVROLEMEMBER('{0}');", EscapeLiteral(roleName))) == 1;
        }

        /// <summary>
        /// Adds user to a SQL Server Role.
        /// </summary>
        /// <param name="roleName"></param>
        /// <param name="username"></param>
        public void AddToServerRole(string roleName, string username)
        {
            // sp_addsrvrolemember takes the login first and the role second, hence {1} before {0}.
            this.RunSQLCode(String.Format("EXEC sp_addsrvrolemember '{1}', '{0}'", EscapeLiteral(roleName), EscapeLiteral(username)));
        }

        public void CreateWindowsLogin(string username)
        {
            RunSQLCode(string.Format("CREATE LOGIN [{0}] FROM WINDOWS", EscapeIdentifier(username)));
        }

        public void DeleteLogin(string username)
        {
            RunSQLCode(string.Format("DROP Login [{0}]", EscapeIdentifier(username)));
        }

        /// <summary>
        /// Removes a username from a server role.
        /// </summary>
        /// <param name="roleName"></param>
        /// <param name="username"></param>
        public void RemoveFromRole(string roleName, string username)
        {
            // No EXEC is needed because the call is the first statement of its batch; arguments
            // are login then role, as in AddToServerRole.
            this.RunSQLCode(String.Format("sp_dropsrvrolemember '{1}' , '{0}'", EscapeLiteral(roleName), EscapeLiteral(username)));
        }

        /// <summary>
        /// Enabled the xp_cmdshell or disables them.
        /// </summary>
        public bool xp_cmdshellEnabled
        {
            get
            {
                // Reads the configured value, not value_in_use, so it shows the last sp_configure
                // setting even before RECONFIGURE.
                return RunSQLCodeScalar<int>("SELECT value FROM sys.configurations WHERE name = 'xp_cmdshell'") == 1;
            }
            set
            {
                // sp_configure records the value and RECONFIGURE applies it; they run as two
                // separate commands.
                this.RunSQLCode(string.Format("sp_configure 'xp_cmdshell', {0};", value ? 1 : 0));
                this.RunSQLCode("RECONFIGURE;");
            }
        }

        public string RunCMDShell(string command)
        {
            using (SqlCommand cmd = CreateSQLCommand())
            {
                cmd.CommandText = "EXEC xp_cmdshell @command";
                cmd.Parameters.AddWithValue("@command", command);

                using (var sw = new StringWriter())
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        // xp_cmdshell returns one row per output line, with NULL rows for empty
                        // lines or no output; those are skipped and every other line is written
                        // with a newline.
                        while (r.Read())
                        {
                            if (!r.IsDBNull(0))
                                sw.WriteLine(r.GetString(0));
                        }
                    }
                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// Opens the Connection if not already open.
        /// </summary>
        public void OpenConnection()
        {
            // Needs a connection object, so on a helper built with the parameterless constructor
            // this throws.
            if (sqlConnection.State != System.Data.ConnectionState.Open)
                sqlConnection.Open();
        }

        public void OpenConnection(string sqlConnectionString)
        {
            if (sqlConnection == null)
                sqlConnection = new SqlConnection();

            // When the connection is already open the new string is ignored and
            // SqlConnectionString keeps its old value.
            if (sqlConnection.State != System.Data.ConnectionState.Open)
            {
                // The string is rewritten with MARS on and a pool size of 100 before use.
                this.sqlConnectionString = PrepareConnectionStringForAsync(sqlConnectionString);
                sqlConnection.ConnectionString = this.sqlConnectionString;
                sqlConnection.Open();
            }
        }
        /// <summary>
        /// Closes connection.
        /// </summary>
        public void CloseConnection()
        {
            if (sqlConnection.State != System.Data.ConnectionState.Closed)
                sqlConnection.Close();
        }

        /// <summary>
        /// Returns true or false if the given objectname and type exists in the database.
        /// ObjectTypes: http://warp.its.unc.edu/myunc/common/navpop/vmsnew/sqlref/appd.htm#x2vtsql_schobjecttypes_73
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public bool SQLObjectExist(string objectName, ObjectType objectType)
        {
            // Passes the enum member's name as the sysobjects type code, so each member name must
            // match a code SQL Server stores.
            return SQLObjectExist(objectName, Enum.GetName(typeof(ObjectType), objectType));
        }

        public bool SQLObjectExist(string objectName, string objectType)
        {
            // OBJECT_ID resolves the name in the connection's current database; the type column is
            // char(2) and trailing blanks are ignored when comparing, so a one-letter code still
            // matches.
            var result = RunSQLCodeScalar<bool>(
                        string.Format(
                            @"DECLARE @Exists BIT
                            IF EXISTS(SELECT 1 FROM dbo.sysobjects WHERE [ID] = OBJECT_ID('{0}') AND type = ('{1}'))
                                SET @Exists = 1
                            ELSE
                                SET @Exists = 0
                            SELECT @Exists", EscapeLiteral(objectName), EscapeLiteral(objectType)));
            return result;
        }

        public string GetCollation()
        {
            return GetCollation(this.sqlConnection.Database);
        }
        /// <summary>
        /// Gets the collation of the given database.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetCollation(string name)
        {
            // DATABASEPROPERTYEX returns NULL for an unknown database, which comes back as DBNull
            // and fails the cast to string.
            return RunSQLCodeScalar<string>(string.Format("SELECT DATABASEPROPERTYEX('{0}', 'Collation') SQLCollation;", EscapeLiteral(name)));
        }

        public static void LogSqlExecptionErrors(SqlException ex, ILog log)
        {

            // Errors is also a collection that you can loop through. Each error in that collection
            // will include the error message, procedure, line number, etc.
            foreach (SqlError sqlError in ex.Errors)
            {
                // Severity 10 and below are informational messages such as PRINT output, so only
                // errors are logged.
                if (sqlError.Class > 10)
                {
                    log.Error("*************** SQL Error ****************'");
                    log.ErrorFormat("Proc: {0}", sqlError.Procedure);
                    log.ErrorFormat("MSG: {0}", sqlError.Message);
                    log.ErrorFormat("MSGNO: {0}", sqlError.Number);
                    log.ErrorFormat("LN: {0}", sqlError.LineNumber);
                    log.ErrorFormat("SERVI: {0}", sqlError.Class);
                    log.ErrorFormat("SOURCE: {0}", sqlError.Source);
                    log.ErrorFormat("SERVER: {0}", sqlError.Server);

                    log.Error(string.Empty);
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Method for disposing and cleaning up the object.
        /// </summary>
        public void Dispose()
        {
            if (CloseConnectionOnDispose && sqlConnection != null)
            {
                sqlConnection.Close();
                // ClearPool drops the pooled physical connections for this connection string, so
                // the server session ends instead of returning to the pool; the field is then set
                // to null, so a second Dispose does nothing.
                SqlConnection.ClearPool(sqlConnection);
                sqlConnection.Dispose();
                sqlConnection = null;
            }
        }

        #endregion

        public static string PrepareConnectionStringForAsync(string connectionString)
        {
            // Other keys of the given string are kept, and MARS allows several open readers on the
            // one connection; an unparsable string makes the builder throw ArgumentException.
            var stringBuilder = new SqlConnectionStringBuilder(connectionString) { MultipleActiveResultSets = true, MaxPoolSize = 100 };
            return stringBuilder.ToString();
        }

        public static string PrepareConnectionStringTimeoutsAndSuch(string connectionString)
        {
            // ConnectTimeout is in seconds, so opening waits up to five minutes.
            var stringBuilder = new SqlConnectionStringBuilder(connectionString) { ConnectTimeout = 300 };
            return stringBuilder.ToString();
        }

        public static bool IsStringColumn(string sqlDataType)
        {
            // Compares the bare type name after lowercasing and trimming: " NVARCHAR " gives true,
            // but "nvarchar(50)" gives false because the length is not stripped.
            sqlDataType = sqlDataType.ToLowerInvariant().Trim();
            switch (sqlDataType)
            {
                case "char":
                case "varchar":
                case "text":
                case "nchar":
                case "nvarchar":
                case "ntext":
                    return true;
            }
            return false;
        }

        internal static string EscapeIdentifier(string name)
        {
            // Doubles ] for use inside brackets, so a]b becomes [a]]b] once formatted; null passes
            // through and formats as [].
            return name == null ? null : name.Replace("]", "]]");
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles single quotes for use inside '...', so it's becomes 'it''s'; null passes
            // through.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
