/*
 * Finds a local Access front-end file and reads connection settings from its tables through the
 * Jet OLE DB provider. LocateFrontend probes a fixed list of folders and returns a file path,
 * which is the kind of path the two readers take. GetConnectionStringFromFennoRelFile turns an
 * ODBC-style string stored in the file into a SqlClient connection string and lets read errors
 * reach the caller. GetLastLoggedeInUID returns a stored user id, or 0 when nothing can be read.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.IO;
using System.Data.SqlClient;


namespace FennoRel
{
    public class Fennorel
    {
        /// <summary>
        /// Returns the first path that exists, in this order: the C:\fennorel folder, the root of
        /// C:, the desktop, then the documents folder and its fennorel subfolder.
        /// </summary>
        public static string LocateFrontend()
        {
            try
            {
                if (File.Exists("C:\\fennorel\\fennorel.mde"))
                {
                    return "C:\\fennorel\\fennorel.mde";
                }
                else if (File.Exists("C:\\fennorel.mde"))
                {
                    return "C:\\fennorel.mde";
                }
                else if (File.Exists(string.Format(@"{0}\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))))
                {
                    return string.Format(@"{0}\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                }
                else if (File.Exists(string.Format(@"{0}\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))))
                {
                    return string.Format(@"{0}\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                }
                else if (File.Exists(string.Format(@"{0}\fennorel\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))))
                {
                    return string.Format(@"{0}\fennorel\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                }
                else if (File.Exists(string.Format(@"{0}\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal))))
                {
                    return string.Format(@"{0}\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                }
                else if (File.Exists(string.Format(@"{0}\fennorel\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal))))
                {
                    return string.Format(@"{0}\fennorel\fennorel.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                }

                // An empty string means no front end was found, so callers have to check for it
                // before using the path.
                return string.Empty;
            }
            catch
            {
                // Any exception during the probing also gives an empty string, so the caller
                // cannot tell a failure apart from a missing file.
                return string.Empty;
            }
        }

        public static string GetConnectionStringFromFennoRelFile(string path)
        {
            string connectionString = string.Empty;
            using (OleDbConnection conn = new OleDbConnection(string.Format("provider=Microsoft.Jet.OLEDB.4.0;data source ={0};", path)))
            {
                using (OleDbCommand command = new OleDbCommand("SELECT * From StartupConnStr", conn))
                {
                    try
                    {
                        conn.Open();
                        OleDbDataReader reader = command.ExecuteReader();
                        // If the table has several rows, the first column of the last row wins;
                        // with no rows the string stays empty.
                        while (reader.Read())
                        {
                            connectionString = reader.GetString(0);
                        }
                        conn.Close();
                    }
                    catch
                    {
                        conn.Close();
                        // Rethrows after closing, so errors from opening or querying reach the
                        // caller, unlike in GetLastLoggedeInUID.
                        throw;
                    }
                }
            }

            // Maps ODBC-style keys to SqlClient ones, e.g. server=SRV;database=DB;uid=u;pwd=p
            // becomes Data Source=SRV;Initial Catalog=DB;User ID=u;Password=p.
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder(connectionString);
            SqlConnectionStringBuilder sqlbuilder = new SqlConnectionStringBuilder();
            // Unlike the optional keys below, server and database are read without a ContainsKey
            // check.
            sqlbuilder.DataSource = (string)builder["server"];
            sqlbuilder.InitialCatalog = (string)builder["database"];

            if (builder.ContainsKey("trusted_connection"))
            {
                // Only the exact, case-sensitive value Yes turns on integrated security; yes or
                // true leaves it false.
                sqlbuilder.IntegratedSecurity = (string)builder["trusted_connection"] == "Yes";
            }

            if (builder.ContainsKey("uid"))
            {
                sqlbuilder.UserID = (string)builder["uid"];
            }

            if (builder.ContainsKey("pwd"))
            {
                sqlbuilder.Password = (string)builder["pwd"];
            }

            return sqlbuilder.ConnectionString;
        }

        /// <summary>
        /// Returns the first column of the last row of ConnStringUID; errors are swallowed, so an
        /// empty table or any failed read gives 0.
        /// </summary>
        public static int GetLastLoggedeInUID(string path)
        {
            int uid = 0;
            using (OleDbConnection conn = new OleDbConnection(string.Format("provider = microsoft.jet.oledb.4.0;data source ={0};", path)))
            {
                using (OleDbCommand command = new OleDbCommand("SELECT * From ConnStringUID", conn))
                {
                    try
                    {
                        conn.Open();
                        OleDbDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // GetInt32 needs an integer column; any other type throws, and the
                            // catch below turns that into the default 0.
                            uid = reader.GetInt32(0);
                        }
                        conn.Close();
                    }
                    catch
                    {
                        conn.Close();
                    }
                }
            }
            return uid;
        }
    }
}
