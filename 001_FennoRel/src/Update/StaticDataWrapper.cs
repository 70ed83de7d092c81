/*
 * Gets a static-data database, downloads and unpacks it or opens it from a path, and loads its
 * tables into a SQL Server database. The constructors only set FileName. CopyStaticData copies
 * every table through a short-lived AccessHelper and then runs a deployment step on the server.
 * GetAccessHelper returns a new helper on each call, which the caller owns and disposes.
 */
using System;
using System.Linq;
using FennoRel.Access;
using System.IO;
using FennoRel.SQL;
using log4net;

namespace FennoRel.Update
{
    public class StaticDataWrapper
    {
        /// <summary>
        /// {0} is the build number and {1} the patch number.
        /// </summary>
        const string DefaultURL = "https://update.vendor.example/{0}/StaticData_{1}.c";
        const string DefaultZipName = @"StaticData.c";

        const string DefaultFileName = "StaticData.wb";

        private string FileName;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            typeof(StaticDataWrapper));

        public StaticDataWrapper(int BuildNo, int BuildPatch)
            : this(new Uri(string.Format(DefaultURL, BuildNo, BuildPatch)))
        { }

        public StaticDataWrapper(Uri url)
        {
            log.DebugFormat("Downloading static data from: {0}", url);
            string TempFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                DefaultZipName);

            if (!Web.DownloadFile(url.AbsoluteUri, TempFile))
                throw new StaticDataWrapperOpenExecption(string.Format("Could not download file from: {0}", url.AbsoluteUri));

            this.StaticDataWrapperPrivate(TempFile, true);
        }

        public StaticDataWrapper(string path, bool isZip = true)
        {
            log.DebugFormat("Opning static data from: {0} IsZip: {1}", path, isZip); 
            this.StaticDataWrapperPrivate(path, isZip);
        }

        /// <summary>
        /// With isZip, the archive is unpacked into the temp folder and FileName is the fixed
        /// DefaultFileName there; otherwise path is the database itself.
        /// </summary>
        private void StaticDataWrapperPrivate(string path, bool isZip)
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
        /// The copy finishes, and its helper is disposed, before the server-side step runs, so that
        /// step sees the copied tables.
        /// </summary>
        public void CopyStaticData(string sqlConnectionString)
        {
            using (AccessHelper AccessHelper = this.GetAccessHelper())
            {
                AccessHelper.CopyAllTabelsToSQLServer(sqlConnectionString);
            }

            using (DatabaseHelper SqlHelper = new DatabaseHelper(sqlConnectionString))
            {
                // When StaticDataDeploy exists as an object of type P, it runs as a stored
                // procedure. Otherwise LanguageLayerLookupFill runs with argument 0 as plain SQL.
                if (SqlHelper.SQLObjectExist("StaticDataDeploy", ObjectType.P))
                    SqlHelper.ExecuteStoredProcedure("StaticDataDeploy");
                else
                    SqlHelper.RunSQLCode("exec LanguageLayerLookupFill 0");
            }
            
        }

        /// <summary>
        /// Returns a new helper on each call; the caller must dispose it, as CopyStaticData does
        /// with using.
        /// </summary>
        public AccessHelper GetAccessHelper()
        {
            return new  AccessHelper(this.FileName);
        }


        public class StaticDataWrapperExecption : Exception
        {
            public StaticDataWrapperExecption()
            { }

            public StaticDataWrapperExecption(string message)
                : base(message)
            { }

            public StaticDataWrapperExecption(string message, Exception innerException)
                : base(message, innerException)
            { }

            protected StaticDataWrapperExecption(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }
        }


        /// <summary>
        /// Thrown by the download constructor when the file cannot be fetched.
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
