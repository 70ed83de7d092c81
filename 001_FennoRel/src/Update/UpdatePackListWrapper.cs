/*
 * Loads the catalog of releases and check procedures from a packlist database inside a zip. The
 * zip is downloaded from a fixed address by default, or taken from a given address or path. Every
 * constructor ends in LoadDataFromFile, which empties both lists and refills them from two tables,
 * so the list properties are filled as soon as construction returns. Any error while reading is
 * rethrown as UpdatePackInvalidFileException carrying only the original message. Dispose only
 * empties the two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FennoRel;
using System.IO;
using System.Data.OleDb;
using log4net;

namespace FennoRel.Update
{
    public class UpdatePackListWrapper : IDisposable
    {
        /// <summary>
        /// Default address used by the parameterless constructor.
        /// </summary>
        const string UpdatePackURL = @"https://update.vendor.example/packlist.zip";
        const string UpdatePackZipName = @"packlist.zip";
        /// <summary>
        /// Name of the database expected inside the zip after it is unpacked into the temp folder.
        /// </summary>
        const string UpdatePackFileName = "packlist.wb";

        /// <summary>
        /// One row of UpdPackReleasePatchList.
        /// </summary>
        public class UpdatePackRelease
        {
            /// <summary>
            /// The numbers match StatusId values in the file, which are cast directly. An unlisted
            /// number still casts and appears as the bare number in DisplayText.
            /// </summary>
            public enum StatusCode
            {
                Stable = 1,
                Preview = 2,
                Beta = 3,
                Alpha = 4,
                Abandoned = 5,
                Intermediary = 6
            }

            public int BuildNo { get; set; }
            public int BuildPatch { get; set; }
            public DateTime BuildDate { get; set; }
            public int FromMinBuildNo { get; set; }
            public string Comment { get; set; }
            public bool IsActive { get; set; }
            public StatusCode Status { get; set; }
            public string SLVersion { get; set; }

            /// <summary>
            /// For example, build 512, patch 3 and Stable give "512.3 Stable" followed by the date
            /// in the current culture's short format.
            /// </summary>
            public string DisplayText
            {
                get { return string.Format("{0}.{1} {2} {3}", BuildNo, BuildPatch, Status, BuildDate.ToShortDateString()); }
            }

            public override string ToString()
            {
                return DisplayText;
            }
        }

        /// <summary>
        /// One row of UpdPackCheckProcedure, held in public fields.
        /// </summary>
        public class UpdatePackCheckProcudure
        {
            public int FromBuildNo;
            public int ToBuildNo;
            public string SPName;
            public string SPCode;
            public bool IsActive;
            public DateTime UpdateDate;
            public int UpdateType;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers persist until the next
        /// load or Dispose.
        /// </summary>
        public List<UpdatePackRelease> UpdatePackReleaseList
        {
            get { return this._UpdatePackReleaseList; }
        }

        public List<UpdatePackCheckProcudure> UpdatePackCheckProcudureList
        {
            get { return this._UpdatePackCheckProcudureList; }
        }

        private List<UpdatePackRelease> _UpdatePackReleaseList =
            new List<UpdatePackRelease>();

        private List<UpdatePackCheckProcudure> _UpdatePackCheckProcudureList =
            new List<UpdatePackCheckProcudure>();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            typeof(UpdatePackListWrapper));
        
        public UpdatePackListWrapper()
        {
            this.UpdatePackListURL(new Uri(UpdatePackURL));
        }

        /// <summary>
        /// The path must be a zip. It is always unpacked into the temp folder, and the packlist.wb
        /// found there is what gets read.
        /// </summary>
        public UpdatePackListWrapper(string filePath)
        {
            log.DebugFormat("Opening Update pack list from: {0}", filePath);
            this.UpdatePackListFilePath(filePath);
        }

        public UpdatePackListWrapper(Uri url)
        {
            log.DebugFormat("Downloading Update pack list from url: {0}", url);
            this.UpdatePackListURL(url);
        }

        /// <summary>
        /// Downloads to the temp folder and then takes the same unzip-and-load path as a local
        /// file.
        /// </summary>
        private void UpdatePackListURL(Uri url)
        {
            //Download
            string TempFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                UpdatePackZipName);

            if (!Web.DownloadFile(url.AbsoluteUri, TempFile))
                throw new Exception(string.Format("Could not download file from: {0}", url.AbsoluteUri));

            //UnZip file
            this.UpdatePackListFilePath(TempFile);
        }

        /// <summary>
        /// The database name is fixed, so the zip must contain packlist.wb at its root.
        /// </summary>
        private void UpdatePackListFilePath(string filePath)
        {
            Zip.UnZip(filePath, Path.GetTempPath());
            string AccessFile = Path.Combine(Path.GetTempPath(), UpdatePackFileName);

            //Load data from temp
            this.LoadDataFromFile(AccessFile);
        }

        private void LoadDataFromFile(string filePath)
        {
            // Clearing first means a load never appends to data from an earlier load.
            this._UpdatePackReleaseList.Clear();
            this._UpdatePackCheckProcudureList.Clear();

            try
            {
                using (OleDbConnection AccessConn = new OleDbConnection(
                string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", filePath)))
                {
                    AccessConn.Open();

                    using (OleDbCommand AccessComm = new OleDbCommand(string.Empty, AccessConn))
                    {
                        AccessComm.CommandText = "select * from UpdPackReleasePatchList";

                        // One command is reused for both queries; each reader is closed before the
                        // next ExecuteReader, because the connection allows only one open reader.
                        OleDbDataReader Read = AccessComm.ExecuteReader();

                        while (Read.Read())
                        {
                            UpdatePackRelease R = new UpdatePackRelease();
                            R.BuildNo = (int)Read["BuildNo"];
                            R.BuildPatch = (int)Read["BuildPatch"];

                            // A null BuildDate becomes DateTime.MinValue. Comment and SLVersion
                            // become null. The remaining columns must be non-null or the casts
                            // throw.
                            R.BuildDate = Read["BuildDate"] is DBNull ?
                                DateTime.MinValue :
                                (DateTime)Read["BuildDate"];

                            R.FromMinBuildNo = (int)Read["FromMinBuildNo"];

                            R.Comment = Read["Comment"] is DBNull ?
                                null :
                                (string)Read["Comment"];

                            R.IsActive = (bool)Read["IsActive"];

                            // StatusId must be stored as an integer for the direct enum cast.
                            R.Status = (UpdatePackRelease.StatusCode)Read["StatusId"];

                            R.SLVersion = Read["SLVersion"] is DBNull ?
                                null :
                                (string)Read["SLVersion"];

                            this._UpdatePackReleaseList.Add(R);
                        }

                        Read.Close();

                        AccessComm.CommandText = "select * from UpdPackCheckProcedure";
                        Read = AccessComm.ExecuteReader();

                        while (Read.Read())
                        {
                            // Only SpCode may be null, and it becomes an empty string. A null in
                            // any other column throws and ends the whole load.
                            UpdatePackCheckProcudure CP = new UpdatePackCheckProcudure()
                            {
                                FromBuildNo = (int)Read["FromBuildNo"],
                                ToBuildNo = (int)Read["ToBuildNo"],
                                SPName = (string)Read["SpName"],
                                SPCode = Read["SpCode"] is DBNull ?
                                    string.Empty :
                                    (string)Read["SpCode"],
                                IsActive = (bool)Read["IsActive"],
                                UpdateDate = (DateTime)Read["UpdateDate"],
                                UpdateType = (int)Read["UpdateType"]
                            };

                            this._UpdatePackCheckProcudureList.Add(CP);
                        }

                        Read.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message of the original error is kept in the new exception.
                throw new UpdatePackInvalidFileException(ex.Message);
            }
        }

        /// <summary>
        /// Holds no file or connection, so disposing only empties the lists.
        /// </summary>
        public void Dispose()
        {
            this._UpdatePackCheckProcudureList.Clear();
            this._UpdatePackReleaseList.Clear();
        }

        /// <summary>
        /// Message returns the stored string instead of the base Exception message.
        /// </summary>
        public class UpdatePackLoadExecption : Exception
        {
            private string _message;

            public UpdatePackLoadExecption(string message)
            {
                this._message = message;
            }

            public override string Message
            {
                get { return _message; }
            }
        }

        /// <summary>
        /// Message returns the stored string, so the original error's text reaches the caller
        /// unchanged.
        /// </summary>
        public class UpdatePackInvalidFileException : Exception
        {
            private string _message;

            public UpdatePackInvalidFileException(string message)
            {
                this._message = message;
            }

            public override string Message
            {
                get { return _message; }
            }
        }
    }
}
