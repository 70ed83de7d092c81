/*
 * Gets an update-package database, downloads and unpacks it or opens it from a path, and looks up
 * stored SQL by object name. The constructors only set FileName. Each lookup opens and closes its
 * own AccessHelper and connection, so the object holds nothing that needs disposing.
 */
using System;
using System.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using FennoRel.Access;
using FennoRel.SQL;
using FennoRel;
using log4net;

namespace FennoRel.Update
{
    public class UpdatePackageWrapper
    {
        const string DefaultURL = "https://update.vendor.example/{0}/UpdatePackage_{1}.c";
        const string DefaultZipName = @"UpdatePackage.c";

        const string DefaultFileName = "UpdatePackage.wb";

        private string FileName { get; set; }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            typeof(UpdatePackageWrapper));

        /// <summary>
        /// {0} is the build number and {1} the patch number.
        /// </summary>
        public UpdatePackageWrapper(int BuildNo, int PatchNo)
            : this(new Uri(string.Format(DefaultURL ,BuildNo, PatchNo)))
        { }

        public UpdatePackageWrapper(Uri url)
        {
            log.DebugFormat("Downloading update package from: {0}", url);
            string TempFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                DefaultZipName);

            if (!Web.DownloadFile(url.AbsoluteUri, TempFile))
                throw new StaticDataWrapperOpenExecption(string.Format("Could not download file from: {0}", url.AbsoluteUri));

            this.UpdatePackageWrapperPrivate(TempFile, true);
        }

        public UpdatePackageWrapper(string path, bool isZip = true)
        {
            log.DebugFormat("Getting update package from: {0} IsZip: {1}", path, isZip);
            this.UpdatePackageWrapperPrivate(path, isZip);
        }

         /// <summary>
         /// With isZip, the archive is unpacked into the temp folder and FileName is the fixed
         /// DefaultFileName there; otherwise path is the database itself.
         /// </summary>
         private void UpdatePackageWrapperPrivate(string path, bool isZip)
         {
             if (isZip)
             {
                Zip.UnZip(path, Path.GetTempPath());

                this.FileName = System.IO.Path.Combine(
                     Path.GetTempPath(),
                     DefaultFileName);
             }
             else
                 this.FileName = path;
         }

        /// <summary>
        /// Returns a new helper on each call; the caller must dispose it.
        /// </summary>
        public AccessHelper GetAccessHelper()
        {
            return new  AccessHelper(this.FileName);
        }

        /// <summary>
        /// Returns SqlCODE from the first tmpReleasePackage row whose ObjName matches. With no
        /// match, ExecuteScalar gives null and so does the method; a DBNull value in SqlCODE throws
        /// on the cast.
        /// </summary>
        public string GetSQLCodeFromObjName(string ObjName)
        {
            using (AccessHelper Ahelper = this.GetAccessHelper())
            using (System.Data.OleDb.OleDbConnection Conn = Ahelper.CreateConnection())
            using (System.Data.OleDb.OleDbCommand Comm = Conn.CreateCommand())
            {
                // OleDb binds ? placeholders by position, so the parameter name is not used.
                // ObjName goes through LIKE, so any wildcard characters in it act as a pattern.
                Comm.CommandText = "SELECT [SqlCODE] FROM [tmpReleasePackage] WHERE [ObjName] LIKE ?";
                // A null name is sent as an empty string, which matches only empty ObjName values.
                Comm.Parameters.AddWithValue("@ObjName", ObjName ?? string.Empty);
                return (string)Comm.ExecuteScalar();
            }
        }


        /// <summary>
        /// Thrown by the download constructor when the package cannot be fetched.
        /// </summary>
        public class StaticDataWrapperOpenExecption : Exception
        {
            public StaticDataWrapperOpenExecption()
            { }

            public StaticDataWrapperOpenExecption(string message)
                : base(message)
            { }

            public StaticDataWrapperOpenExecption(string message, Exception innerException)
                : base(message, innerException)
            { }

            protected StaticDataWrapperOpenExecption(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }
        }
    }
}
