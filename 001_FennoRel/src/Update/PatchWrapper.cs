/*
 * Gets a patch database, downloads and unpacks it or opens it from a path, reads its patch rows in
 * PatchId order and runs their SQL against a SQL Server. The constructors only set FileName.
 * GetPatches opens its own Jet connection on each call and returns a fully loaded list.
 * PatchDatabase filters that list by the BeforeStatic flag and runs each patch's SqlCode in order.
 * After each patch it records that patch's build and patch numbers on the server, so the stored
 * version follows the last patch reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.OleDb;
using System.Data.SqlClient;
using FennoRel.SQL;
using log4net;


namespace FennoRel.Update
{
    public class PatchWrapper 
    {
        /// <summary>
        /// {0} is the build number and {1} the patch number; for example, (512, 3) gives an address
        /// ending in 512/Patch_3.c.
        /// </summary>
        const string DefaultURL = "https://update.vendor.example/{0}/Patch_{1}.c";
        const string DefaultZipName = @"Patch.c";

        /// <summary>
        /// Name of the database expected inside the archive after extraction into the temp folder.
        /// </summary>
        const string DefaultFileName = "Patch.wb";

        private string FileName { get; set; }
        private int BuildNo { get; set; }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            typeof(PatchWrapper));

        public PatchWrapper(int BuildNo, int BuildPatch)
            :this(new Uri(string.Format(DefaultURL,BuildNo, BuildPatch)))
        { }

        public PatchWrapper(Uri url)
        {
            log.DebugFormat("Downloading patch data from: {0}", url);
            string TempFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                DefaultZipName);

            if (!FennoRel.Web.DownloadFile(url.AbsoluteUri ,TempFile))
                throw new PatchWrapperOpenException(string.Format("Could not download the file: {0}", url.AbsoluteUri));

            this.PatchWrapperOpenPrivate(TempFile, true);
        }

        public PatchWrapper(string path, bool isZip = true)
        {
            log.DebugFormat("Opninig Path Data from: {0} IsZip: {1}", path, isZip);
            this.PatchWrapperOpenPrivate(path,isZip);
        }

        /// <summary>
        /// With isZip, the archive is unpacked into the temp folder and FileName is the fixed
        /// DefaultFileName there; otherwise path is the database itself. No file is opened here, so
        /// a missing database only shows up when GetPatches runs.
        /// </summary>
        private void PatchWrapperOpenPrivate(string path, bool isZip)
        {
            if (isZip)
            {
                ICSharpCode.SharpZipLib.Zip.FastZip Fs = new ICSharpCode.SharpZipLib.Zip.FastZip();
                Fs.ExtractZip(path, System.IO.Path.GetTempPath(), string.Empty);

                this.FileName = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    DefaultFileName);
            }
            else
                this.FileName = path;
        }

        /// <summary>
        /// Reads all of UpdPatchMaster into memory, ordered by PatchId, and returns the finished
        /// list, so callers hold no open reader.
        /// </summary>
        public IEnumerable<FennoRelPatch> GetPatches()
        {
            List<FennoRelPatch> ReturnList = new List<FennoRelPatch>();

            using (OleDbConnection Conn = new OleDbConnection(
                                string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", this.FileName))) 
            using (OleDbCommand Comm = new OleDbCommand("SELECT * FROM UpdPatchMaster ORDER BY PatchId", Conn))
            {
                Conn.Open();
                using (OleDbDataReader Read = Comm.ExecuteReader())
                {
                    // BeforeStatic is optional. GetOrdinal throws IndexOutOfRangeException when
                    // the column is missing; the catch leaves index null, so every patch gets a
                    // null BeforeStatic.
                    int? index = null;
                    try
                    {
                        index = Read.GetOrdinal("BeforeStatic");
                    }
                    catch (IndexOutOfRangeException) { }

                    while (Read.Read())
                    {
                        FennoRelPatch WBP = new FennoRelPatch();
                        // These direct casts require non-null values of exactly these types; a
                        // DBNull here throws InvalidCastException.
                        WBP.BuildNo = (int)Read["BuildNo"];
                        WBP.UpdateNo = (int)Read["UpdateNo"];
                        WBP.BuildPatch = (int)Read["BuildPatch"];

                        // Nullable text columns are copied only when present and otherwise stay
                        // null.
                        if (!(Read["SqlCode"] is DBNull))
                            WBP.SqlCode = (string)Read["SqlCode"];

                        if (!(Read["Comment"] is DBNull))
                             WBP.Comment = (string)Read["Comment"];

                        WBP.AllowError = (bool)Read["AllowError"];

                        // A null CreateDate leaves the property at DateTime.MinValue, the default
                        // for DateTime.
                        if (!(Read["CreateDate"]is DBNull))
                            WBP.CreateDate = (DateTime)Read["CreateDate"];

                        if (!(Read["CreatedBy"] is DBNull))
                            WBP.CreatedBy = (string)Read["CreatedBy"];

                        WBP.MdeOnly = (bool)Read["MdeOnly"];
                        WBP.PatchId = (int)Read["PatchId"];

                        // The column index is fetched once before the loop and reused for every
                        // row.
                        if (index != null)
                            WBP.BeforeStatic = Read.GetBoolean(index.Value);

                        ReturnList.Add(WBP);
                    }
                }

                Conn.Close();
            }
            return ReturnList;
        }

        /// <summary>
        /// Runs one pass of patches against the server; beforeStaticData selects which pass.
        /// </summary>
        public void PatchDatabase(string sqlConnectionString, bool beforeStaticData)
        {
            // Parsing the string through SqlConnectionStringBuilder means a malformed string
            // throws before any patch runs.
            SqlConnectionStringBuilder ConnStr =
                new SqlConnectionStringBuilder(sqlConnectionString);

            using (DatabaseHelper SqlHelper = new DatabaseHelper(ConnStr.ConnectionString))
            {
                // Patches with no BeforeStatic value run in both passes; the others run only when
                // their flag equals beforeStaticData. For example, with false, a null patch runs,
                // a false patch runs and a true patch is skipped.
                foreach (FennoRelPatch Patch in this.GetPatches().Where(x => 
                            x.BeforeStatic != null ? x.BeforeStatic.Value == beforeStaticData : true))
                {
                    try
                    {
                        SqlHelper.RunSQLCode(Patch.SqlCode);
                    }
                    catch (Exception Ex)
                    {
                        // With AllowError set, the failure is swallowed and the loop continues;
                        // otherwise the loop stops and the original error is kept as the inner
                        // exception.
                        if (!Patch.AllowError)
                            throw new PatchWrapperPatchFailedException(
                                string.Format("Patch: {0} failed", Patch.PatchId), Ex);
                    }
                    // This runs after a successful or tolerated patch, so the recorded patch
                    // number moves past an allowed failure; a thrown failure stops before this
                    // call.
                    SqlHelper.SetBuildPatch(Patch.BuildNo, Patch.BuildPatch);
                }
            }
        }


        /// <summary>
        /// In-memory copy of one UpdPatchMaster row as filled by GetPatches.
        /// </summary>
        public class FennoRelPatch
        {
            public int BuildNo { get; set; }
            public int UpdateNo { get; set; }
            public int BuildPatch { get; set; }
            public string SqlCode { get; set; }
            public string Comment { get; set; }
            public bool AllowError { get; set; }
            public DateTime CreateDate { get; set; }
            public string CreatedBy { get; set; }
            public bool MdeOnly { get; set; }
            public int PatchId { get; set; }
            /// <summary>
            /// Null means the source file has no BeforeStatic column, and PatchDatabase then runs
            /// the patch in either pass.
            /// </summary>
            public bool? BeforeStatic { get; set; }
        }

        public class PatchWrapperOpenException : Exception
        {
            public PatchWrapperOpenException()
            { }

            public PatchWrapperOpenException(string message) : base(message)
            { }

            public PatchWrapperOpenException(string message, Exception innerException)
                : base(message, innerException)
            { }

            protected PatchWrapperOpenException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }
        }

        /// <summary>
        /// Thrown by PatchDatabase with the failing PatchId in the message and the SQL error as the
        /// inner exception.
        /// </summary>
        public class PatchWrapperPatchFailedException : Exception
        {
            public PatchWrapperPatchFailedException()
            { }

            public PatchWrapperPatchFailedException(string message)
                : base(message)
            { }

            public PatchWrapperPatchFailedException(string message, Exception innerException)
                : base(message, innerException)
            { }

            protected PatchWrapperPatchFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }
        }
    }
}
