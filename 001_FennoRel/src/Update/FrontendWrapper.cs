/*
 * Gets a front-end database file and edits it through a single AccessHelper that lives as long as
 * the object. The file is either downloaded and unpacked, or opened from a given path. Every
 * constructor ends in FrontendWrapperOpenPrivate, which sets FileName and creates that helper, so
 * the public methods rely on construction having succeeded. HideAllTables, LinkAllTables,
 * SetConnectionString and SetFrontendReady write into the Access file. SyncPatchNumberWithServer
 * reads a value from that file and writes it to the SQL Server named by the connection string.
 * Dispose releases the helper.
 */
using System;
using System.Linq;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;
using ICSharpCode.SharpZipLib.Zip;
using FennoRel.Access;
using FennoRel.SQL;


namespace FennoRel.Update
{
    public class FrontendWrapper : IDisposable
    {
        /// <summary>
        /// The {0} placeholder takes the build number, so the build folder is the only part of the
        /// address that varies.
        /// </summary>
        const string DefaultURL = "https://update.vendor.example/{0}/fennorelmde.c";
        /// <summary>
        /// Name the downloaded archive is saved under inside the user's temp folder.
        /// </summary>
        const string DefaultZipName = @"fennorelmde.c";

        /// <summary>
        /// Name of the database expected inside the archive; after extraction FileName points at
        /// this name in the temp folder.
        /// </summary>
        const string DefaultFileName = "fennorel.mde";

        public string FileName { get { return this._FileName; } }

        private string _FileName;
        /// <summary>
        /// Created once in FrontendWrapperOpenPrivate, shared by every edit method and released by
        /// Dispose.
        /// </summary>
        AccessHelper Ahelper;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            typeof(FrontendWrapper));

        public FrontendWrapper(int BuildNo)
            : this(new Uri(string.Format(DefaultURL, BuildNo)))
        { }

        public FrontendWrapper(Uri url)
        {
            log.DebugFormat("Downloading frontend from: {0}", url);
            string TempFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                DefaultZipName);

            // A false return becomes FrontendWrapperOpenException, and the archive is never
            // unpacked.
            if (!FennoRel.Web.DownloadFile(url.AbsoluteUri, TempFile))
                throw new FrontendWrapperOpenException(string.Format("Could not download the file: {0}", url.AbsoluteUri));

            FrontendWrapperOpenPrivate(TempFile, true);
        }

        public FrontendWrapper(string path, bool isZip = true)
        {
            log.DebugFormat("Open frontend from: {0} IsZip: {1}", path, isZip);
            FrontendWrapperOpenPrivate(path, isZip);
        }

        /// <summary>
        /// With isZip, the archive is extracted into the temp folder with an empty filter and
        /// FileName becomes the fixed DefaultFileName there, whatever the archive was called;
        /// otherwise path is used as the database itself. The helper is created last so it opens
        /// whichever file was chosen.
        /// </summary>
        private void FrontendWrapperOpenPrivate(string path, bool isZip)
        {
            if (isZip)
            {
                ICSharpCode.SharpZipLib.Zip.FastZip Fs = new ICSharpCode.SharpZipLib.Zip.FastZip();
                Fs.ExtractZip(path, System.IO.Path.GetTempPath(), string.Empty);

                this._FileName = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    DefaultFileName);
            }
            else
                this._FileName = path;

            this.Ahelper = new AccessHelper(this.FileName);
        }

        public void HideAllTables()
        {
            // AccessHelper reports failure by returning false; this turns it into an exception.
            if (!Ahelper.HideAllTables())
                throw new Exception("Could not hide all tabels");
        }

        public void LinkAllTables(string sqlConnectionString)
        {
            Ahelper.LinkAllFennoRelTables(sqlConnectionString);
        }

        public void SetFrontendReady()
        {
            // The UPDATE has no WHERE clause, so both flags are cleared on every row of sysUpdate.
            this.Ahelper.RunSqlCommandOnAccessDatabase("UPDATE sysUpdate SET wbReconnect = false, wbCloseNow = false");
        }

        public void SetConnectionString(string sqlConnectionString)
        {
            // The table is emptied first, so after the insert it holds exactly one row.
            this.Ahelper.RunSqlCommandOnAccessDatabase("DELETE * from StartupConnStr");
            // The SQL Server string is converted to the Access form, and a null result becomes an
            // empty string. Single quotes are doubled so the value stays one literal; for example,
            // a'b is stored as a''b.
            this.Ahelper.RunSqlCommandOnAccessDatabase(string.Format(
                "INSERT INTO StartupConnStr VALUES ('{0}')",
                (AccessHelper.SQLConnectionStringToAccess(sqlConnectionString) ?? string.Empty).Replace("'", "''")));
        }

        /// <summary>
        /// Copies wbSubVersion from the front end's sysUpdate into BuildPatch on the wbVersion row
        /// with the highest BuildNo on the server. The two connections are opened from different
        /// helpers and both are disposed at the end.
        /// </summary>
        public void SyncPatchNumberWithServer(string sqlConnectionString)
        {
            using (DatabaseHelper SqlHelper = new DatabaseHelper(sqlConnectionString))
            using (OleDbConnection OleConn = this.Ahelper.CreateConnection())
            {
                using (OleDbCommand OleComm = OleConn.CreateCommand())
                {
                    OleComm.CommandText = "SELECT wbSubVersion FROM sysUpdate";
                    // ExecuteScalar returns the first column of the first row, so with several
                    // rows only the first counts. The cast throws if the value is null or not an
                    // int.
                    int patchNumber = (int)OleComm.ExecuteScalar();

                    using (SqlCommand SqlComm = SqlHelper.CreateSQLCommand())
                    {
                        // patchNumber is an int, so it formats as plain digits; for example, 7
                        // yields "set BuildPatch = 7".
                        SqlComm.CommandText = string.Format(
                            "update wbVersion set BuildPatch = {0} where BuildNo = (SELECT max(BuildNo) FROM wbversion)",
                            patchNumber);

                        SqlComm.ExecuteNonQuery();
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Ahelper.Dispose();
        }

        public class FrontendWrapperOpenException : Exception
        {
            public FrontendWrapperOpenException()
            { }

            public FrontendWrapperOpenException(string message) : base(message)
            { }

            public FrontendWrapperOpenException(string message, Exception innerException)
                : base(message, innerException)
            { }

            protected FrontendWrapperOpenException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }
        }
    }
}
