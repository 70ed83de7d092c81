using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using log4net;
using FennoRel.Access;
using FennoRel.SQL;

namespace FennoRel.Update
{
	/// <summary>
	/// Wrapper for updating a full FennoRel solution, can be run 
	/// as a background worker or in-out of a windows form.
	/// </summary>
	public class FullUpdateWrapper
	{
		#region Fields
		static ILog log = LogManager.GetLogger(typeof(FullUpdateWrapper));

		bool updateDBCreated;
		bool realDBRenamed;
		string updateDBName;
		string oldDBName;
		string SilverlightPath;
		string V9WebsiteDirectory;
		#endregion Fields
		#region Properties
		/// <summary>
		/// Gets or sets the connection string, default string is empty, but should be set or an exception will be raised
		/// </summary>
		public string ConnectionString { get; set; }

		/// <summary>
		/// Gets sets the connection string for the website(only used if update Silverlight is true)
		/// If this is NULL ConnectionString will be used instead
		/// </summary>
		public string WebConfigConnectionString { get; set; }
		
		/// <summary>
		/// Which release to change to
		/// </summary>
		public UpdatePackListWrapper.UpdatePackRelease ToRelease { get; set; }		
		
		/// <summary>
		/// Should the back end be updated/Patched. This CAN occor multiple times!!!
		/// </summary>
		public bool Backend { get; set; }

		/// <summary>
		/// Should the patch data be uppdated. Should only happend once!
		/// </summary>
		public bool PatchData { get; set; }

		/// <summary>
		/// Should the static data be uppdated. Should only happend once!
		/// </summary>
		public bool StaticData { get; set; }
		
		/// <summary>
		/// Should the frontend be updated
		/// </summary>
		public bool Frontend { get; set; }

		/// <summary>
		/// Should the web access be updated
		/// </summary>
		public bool WebAccess { get; set; }

		/// <summary>
		/// Should the silverlight version be updated
		/// </summary>
		public bool Silverlight { get; set; }
		
		/// <summary>
		/// Should SSL be enabled in the web.config file(only used if update Silverlight is true)
		/// </summary>
		public bool UseSSLWebConfig { get; set; }

		/// <summary>
		/// Should use of SSL for reverse proxy be enabled
		/// </summary>
		public bool UseSSLReverseProxy { get; set; }

		/// <summary>
		/// Should the V9 version of FennoRel.NET be updated
		/// </summary>
		public bool UpdateV9 { get; set; }

		/// <summary>
		/// Should the silverlight version use CDN for news feed
		/// </summary>
		public bool UseSilverlightCDN { get; set; }
		
		/// <summary>
		/// Should the database be dropped and restored, to optimize space usage
		/// </summary>
		public bool DropAndRestoreDatabase { get; set; }
		
		/// <summary>
		/// Do not download any files, use the local data files instead
		/// </summary>
		public bool UseLocalDataFiles { get; set; }

		/// <summary>
		/// Local basic pack zip, used when UseLocalDataFiles is true
		/// </summary>
		public string LocalDataUpdatePack { get; set; }

		/// <summary>
		/// Local Pack List, used when UseLocalDataFiles is true
		/// </summary>
		public string LocalDataUpdatePackList { get; set; }
		
		/// <summary>
		/// Local frontend, used when UseLocalDataFiles is true
		/// </summary>
		public string LocalDataFrontend { get; set; }

		/// <summary>
		/// Local Static Data, used when UseLocalDataFiles is true
		/// </summary>
		public string LocalDataStaticData { get; set; }

		/// <summary>
		/// Local Patch Data, used when UseLocalDataFiles is true
		/// </summary>
		public string LocalDataPatchData { get; set; }

		/// <summary>
		/// Local Web Access, used when UseLocalDataFiles is true
		/// </summary>
		public string LocalDataWebAccess { get; set; }

		/// <summary>
		/// Local Silverlight, used when UseLocalDataFiles is true
		/// </summary>
		public string LocalDataSilverlight { get; set; }

		/// <summary>
		/// Should be used for caching previous update package downloads.
		/// </summary>
		public string CacheFolder { get; set; }
		
		/// <summary>
		/// Path to the root folder of the new frontend, if empty basic seting 146 will be used
		/// </summary>
		public string NewFrontendPath { get; set; }
		
		/// <summary>
		/// Path to the root folder of the new Web Access, if empty basic seting 205 will be used
		/// </summary>
		public string NewWebAccessPath { get; set; }

		/// <summary>
		/// Path to the root folder of the new Silverlight Site, if empty basic seting 654 will be used
		/// </summary>
		public string NewSilverlightPath { get; set; }

		/// <summary>
		/// New path for the V9 website
		/// </summary>
		public string NewV9WebsiteDirectory { get; set; }
		
		/// <summary>
		/// Should the update stop before the backend update stored procedure is executed, for testing
		/// </summary>		
		public bool AbortBeforeExecutingUpdateStoredProcedure { get; set; }

		/// <summary>
		/// Should encryption be enabled on database objects upgraded
		/// </summary>
		public bool EncryptDatabaseObjects { get; set; }

		/// <summary>
		/// Should the update be reported to FennoRel Software
		/// </summary>
		public bool ReportUpdateToFennoRelSoftware { get; set; }


		/// <summary>
		/// Is the BackGroundWorker Class Busy or cancling, do not run this if true
		/// </summary>
		public bool IsBusy
		{
			get { return bgWorkerUpdate.IsBusy; }			
		}
		#endregion Properties

		#region Events
		/// <summary>
		/// Raised when the full update process is finished, user interface should be enabled again
		/// </summary>
		public event RunWorkerCompletedEventHandler RunCompleted;

		/// <summary>
		/// Raises the RunCompleted event
		/// </summary>
		public virtual void OnRunCompleted(RunWorkerCompletedEventArgs ea)
		{
			if (RunCompleted != null)
			{
				RunCompleted(this, ea);
			}
		}
				
		public class UserPromptEventArgs : EventArgs
		{
			#region Properties
			public bool Response { get; set; }
			public string Message { get; private set; }
			public string Subject { get; private set; }
			public bool IsInformation { get; private set; }
			public PromptType PromptTypeInfo { get; private set; }

			public enum PromptType : int
			{
				Reupdate = 0,
				UnstabileVersion = 1,
				Unknown = 2
			}

			#endregion Properties

			public UserPromptEventArgs() { }

			public UserPromptEventArgs(string message, string subject, bool isInformation, PromptType promtType = PromptType.Unknown)
			{
				Message = message;
				Subject = subject;
				IsInformation = isInformation;
				PromptTypeInfo = promtType;
			}
		}

		public delegate void UserPromptDelegate(object sender, UserPromptEventArgs e);

		public event UserPromptDelegate UserPrompt;
		
		public virtual void OnUserPrompt(UserPromptEventArgs ea)
		{
			log.DebugFormat("User prompt: {0}", ea.Message);

			if (UserPrompt != null)
			{
				UserPrompt(this, ea);
			}
		}
		#endregion Events

		BackgroundWorker bgWorkerUpdate = new BackgroundWorker();
		BackgroundWorker bgWorkerDBUpdateStatus = new BackgroundWorker();

		public FullUpdateWrapper()
		{
			bgWorkerUpdate.DoWork += bgWorkerUpdate_DoWork;
			bgWorkerUpdate.RunWorkerCompleted += bgWorkerUpdate_RunWorkerCompleted;
			bgWorkerUpdate.WorkerReportsProgress = false;
			bgWorkerUpdate.WorkerSupportsCancellation = true;

			bgWorkerDBUpdateStatus.DoWork += bgWorkerDBUpdateStatus_DoWork;
			bgWorkerDBUpdateStatus.WorkerReportsProgress = false;
			bgWorkerDBUpdateStatus.WorkerSupportsCancellation = true;
						
			EncryptDatabaseObjects = true;
			ReportUpdateToFennoRelSoftware = true;
			log.Debug("Intialized FullUpdateWrapper");
		}

		/// <summary>
		/// Creates a wrapper for updating the given database to the given release
		/// </summary>
		/// <param name="ConnectionString">Connction string to the database to be updated</param>
		/// <param name="ToRelease">A wrapper object specifing the update package to be updated to</param>
		public FullUpdateWrapper(string ConnectionString, UpdatePackListWrapper.UpdatePackRelease ToRelease)
			: this()
		{
			this.ConnectionString = ConnectionString;
			this.ToRelease = ToRelease;			
		}

		/// <summary>
		/// Starts updating (On a backgroung thread)
		/// </summary>
		public void StartWorkAsync()
		{
			bgWorkerUpdate.RunWorkerAsync();
		}

		void bgWorkerUpdate_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				log.Info("Getting information and testing");
				var conSB = new SqlConnectionStringBuilder(ConnectionString);

				if (ToRelease == null)
					throw new ArgumentNullException("ToRelease", "To release must be specified");

				//Wbmaster does not support Patch or Static
				if (conSB.InitialCatalog.ToLowerInvariant().Contains("wbmaster"))
				{
					if (PatchData || StaticData || Backend)
					{
						log.Error("Please note that you can not update wbmaster with Patch or Static Data");
						StaticData = false;
						PatchData = false;
					}
				}

				using (DatabaseHelper dbHelperOld = new DatabaseHelper(conSB.ConnectionString))
				{
					int OldBuildNo = dbHelperOld.GetDatabaseBuildNo();
					int NewBuildNo = ToRelease.BuildNo;

					// Wrong input for update
					if (OldBuildNo > NewBuildNo)
					{
						// Give the error about the former buildno
						throw new Exception(string.Format("You can not downgrade a database, please select a version higher then: {0}", OldBuildNo));
					}

					// No use of patch data, if the version is different						
					if (ToRelease.BuildNo != OldBuildNo && !Backend)
					{
						throw new Exception("You have selected a higher build number then the current databases. If you wish to updated to this version, please check \"Backend\"");
					}
					else if (ToRelease.BuildNo == OldBuildNo)
					{
						if (dbHelperOld.GetDatabaseBuildPatchNo() > ToRelease.BuildPatch)
						{
							throw new Exception("FennoRel does not support down patching. Please select a newer version.");
						}
					}

					log.Info("Checking basic info, build number, production status, etc");
					if (dbHelperOld.IsProcutionDatabase() && ToRelease.Status != UpdatePackListWrapper.UpdatePackRelease.StatusCode.Stable)
					{
						if (dbHelperOld.GetSysVariable("791") == "0")
						{
							throw new Exception("System variable: AllowPreviewReleases (791) is in affect, you are not allowed to update this database, to anything else then a stable release.");
						}
						UserPromptEventArgs uPromtEa = new UserPromptEventArgs(string.Format("You are about to update a production database to a {0} release!\nAre you sure you wish to do this!", ToRelease.Status), string.Empty, false, UserPromptEventArgs.PromptType.UnstabileVersion);
						OnUserPrompt(uPromtEa);
						if (!uPromtEa.Response)
						{
							throw new Exception(string.Format("User did not wish to update to a {0} release", ToRelease.Status));
						}
					}

					//Check for abandoned packages for all systems.	
					if (ToRelease.Status == UpdatePackListWrapper.UpdatePackRelease.StatusCode.Abandoned)
					{
						UserPromptEventArgs uPromtEa = new UserPromptEventArgs(string.Format("You are about to update to an {0} release!\nAre you sure you wish to do this!", ToRelease.Status), string.Empty, false, UserPromptEventArgs.PromptType.UnstabileVersion);
						OnUserPrompt(uPromtEa);
						if (!uPromtEa.Response)
						{
							throw new Exception(string.Format("User did not wish to update to an {0} release", ToRelease.Status));
						}
					}

					log.Info("Getting PackList");
					UpdatePackListWrapper packList = UseLocalDataFiles ? new UpdatePackListWrapper(LocalDataUpdatePackList) : new UpdatePackListWrapper();

					if (Backend || OldBuildNo > 802068)
					{
						log.Info("Closing System to disconnect users");
						dbHelperOld.CloseSystem = true;

						if (dbHelperOld.IsProcutionDatabase())
						{
							log.Debug("Production database, please wait!");
							var sw = new Stopwatch();
							sw.Start();
							while (sw.Elapsed.TotalSeconds < 60)
							{
								log.InfoFormat("Waiting {0:00}s for clients to close", (60 - sw.Elapsed.TotalSeconds));
								System.Threading.Thread.Sleep(1000);
							}
							sw.Stop();

							var agentStopwatch = new Stopwatch();
							agentStopwatch.Start();
							while (dbHelperOld.RunSQLCodeScalar<int>("SELECT COUNT(AgentExecId) FROM AgentSchedule WHERE IsActive = 1 AND IsRunning = 1") > 0 && agentStopwatch.Elapsed.TotalSeconds < 120)
							{
								log.InfoFormat("Wating for all Agents to be shutdown, maximum wait remaining {0:000}", (120 - agentStopwatch.Elapsed.TotalSeconds));
								System.Threading.Thread.Sleep(1000);
							}
							agentStopwatch.Stop();
						}
					}

					if (Silverlight)
					{
						SilverlightPath = NewSilverlightPath;

						if (String.IsNullOrEmpty(SilverlightPath))
						{
							SilverlightPath = dbHelperOld.GetSysVariable("654");
						}

						if (!Directory.Exists(SilverlightPath))
							throw new Exception("The Silverlight path is not valid! Please correct basic setting 654 or set the path manualy.");

						log.Info("Set website offline for update");
						FileHandling.SetAppOnline(false, SilverlightPath);
					}

					if (UpdateV9)
					{
						V9WebsiteDirectory = NewV9WebsiteDirectory;
						if (string.IsNullOrEmpty(V9WebsiteDirectory))
						{
							V9WebsiteDirectory = dbHelperOld.GetSysVariable("V9WebSiteDirectory");
						}
						if (String.IsNullOrEmpty(V9WebsiteDirectory))
						{
							throw new NotImplementedException("Empty paths for V9 Website directory is not supported.");
						}

						if (!Directory.Exists(V9WebsiteDirectory))
						{
							throw new Exception("V9 Website Directory path is invalid.");
						}

						log.Info("Set V9 Website offline");
						FileHandling.SetAppOnline(false, V9WebsiteDirectory);

					}

					#region Backend
					if (Backend)
					{
						//Check if both pack and static is selectet for update. This is still not usefull if the update is a
						//Higher version, and only contains static data.
						if (!(StaticData && PatchData))
						{
							if (!Debugger.IsAttached)
							{
								throw new Exception("You need to select both Pack and Static Data to update the backend");
							}
						}

						if (OldBuildNo == NewBuildNo)
						{
							throw new Exception(string.Format("The Backend checkbox should not be checked, unless updating to a higher build number!\nEither uncheck the Backend checkbox, or select a new version with a build number which is over {0}.", NewBuildNo));
						}

						if (OldBuildNo < ToRelease.FromMinBuildNo)
						{
							throw new Exception(string.Format("Database needs to be at least version: {0} if you wish to update to version {1}", ToRelease.FromMinBuildNo, NewBuildNo));
						}

						//Run pre checks:
						log.Info("Running checks");

						foreach (var prox in packList.UpdatePackCheckProcudureList.Where(x => x.FromBuildNo >= OldBuildNo && x.ToBuildNo <= NewBuildNo))
						{
							dbHelperOld.RunSQLCode(prox.SPCode); // May Throw an Execption
							object checkResult = dbHelperOld.RunSQLCodeScalar(string.Format("EXEC {0}", prox.SPName));
							if (checkResult is string)
							{
							    Exception checkError = new Exception(checkResult.ToString());
								log.Fatal(checkError.Message);
								throw checkError;
							}
							else
							{
								log.DebugFormat("Result for: {0} Result: {1}", prox.SPName, checkResult); // Should be 0
							}
						}


						log.Info("Getting Update Package");
						UpdatePackageWrapper updateDB = UseLocalDataFiles ? new UpdatePackageWrapper(LocalDataUpdatePack, true) : new UpdatePackageWrapper(NewBuildNo, ToRelease.BuildPatch);

						log.DebugFormat("Closing database connection to: {0}", HideConnectionPassword(dbHelperOld.SqlConnectionString));
						dbHelperOld.CloseConnection();

						#region Update Database
						log.Info("Renaming Database");
						updateDBName = string.Format("{0}_{1}_{2}_Update", conSB.InitialCatalog, NewBuildNo, DateTime.Now.ToFileTime());
						oldDBName = string.Format("{0}{1}OLD", conSB.InitialCatalog, OldBuildNo);

						log.DebugFormat("Update database name: {0}", updateDBName);
						log.DebugFormat("Old database name: {0}", oldDBName);

						//Needs to be connected to master to run the UTL_RenameDB code.
						var conSbUTLRenameDB = new SqlConnectionStringBuilder(conSB.ConnectionString);
						conSbUTLRenameDB.InitialCatalog = "master";
						log.DebugFormat("Created master connection string: {0}", HideConnectionPassword(conSbUTLRenameDB.ConnectionString));

						using (DatabaseHelper dbHelperMaster = new DatabaseHelper(conSbUTLRenameDB.ConnectionString))
						{
							dbHelperMaster.RunSQLCode(
@"IF EXISTS (SELECT * FROM sys.sysobjects WHERE name = 'utl_renamedb' AND xtype = 'p')
DROP PROCEDURE utl_renamedb");
							dbHelperMaster.RunSQLCode(updateDB.GetSQLCodeFromObjName("UTL_RenameDB"), throwException: false);

							dbHelperMaster.RunSQLCode(string.Format("EXEC UTL_RenameDB '{0}', '{1}'", EscapeSqlString(conSB.InitialCatalog), EscapeSqlString(oldDBName)));
							log.Debug("Database renamed, rollback is now posible");
							realDBRenamed = true;

							log.Debug("Creating new database");
							dbHelperMaster.CreateDatabase(updateDBName, dbHelperMaster.GetCollation(oldDBName));

							log.Debug("Update DB Creating rollback now enabled");
							updateDBCreated = true;
						}

						var conSbUpdateDB = new SqlConnectionStringBuilder(conSB.ConnectionString);
						conSbUpdateDB.InitialCatalog = updateDBName;
						log.DebugFormat("Update database connection string: {0}", HideConnectionPassword(conSbUpdateDB.ConnectionString));

						log.InfoFormat("Open connection the database: {0}", updateDBName);

						//Db Connection object to new database, and the
						//temprory updating SP is created						
						using (DatabaseHelper dbHelper = new DatabaseHelper(conSbUpdateDB.ConnectionString))
						{

							log.Info("Copy data to SQL Server");
							using (AccessHelper access = updateDB.GetAccessHelper())
							{
								access.CopyAllTabelsToSQLServer(conSbUpdateDB.ConnectionString, true);
							}

							log.Info("Copy update SP");
							dbHelper.RunSQLCode(updateDB.GetSQLCodeFromObjName("BackendUpdateExecute"), throwException: false);

							if (!bgWorkerDBUpdateStatus.IsBusy)
							{
								bgWorkerDBUpdateStatus.RunWorkerAsync(conSbUpdateDB.ConnectionString);
							}

							if (AbortBeforeExecutingUpdateStoredProcedure)
							{
								log.InfoFormat("Update Database: {0}", HideConnectionPassword(conSbUpdateDB.ConnectionString));
								log.InfoFormat("Original Database: {0}", HideConnectionPassword(conSB.ConnectionString));
								log.InfoFormat("EXEC BackendUpdateExecute '{0}', {1}", oldDBName, NewBuildNo);

								updateDBCreated = false;
								realDBRenamed = false;

								throw new Exception("User Requested Execption: Stop before \"Backend Update Execute\"");
							}

							int intResult = 0;
							// Run EXEC BackendUpdateExecute '{FennoRel}Old', <BuildNo>							
							using (SqlCommand cmd = dbHelper.CreateSQLCommand())
							{
                                if (NewBuildNo >= 802009)
                                {
                                    cmd.CommandText = string.Format("EXEC BackendUpdateExecute '{0}', {1}, 0, {2}", EscapeSqlString(oldDBName), NewBuildNo, EncryptDatabaseObjects ? 1 : 0);
                                }
                                else
                                {
                                    cmd.CommandText = string.Format("EXEC BackendUpdateExecute '{0}', {1}", EscapeSqlString(oldDBName), NewBuildNo);
                                }                            
                                try
                                {
                                    intResult = (int)(cmd.ExecuteScalar());
                                }
                                catch (SqlException ex)
                                {
                                    //Log all sql exceptions => All MsgIDs
                                    DatabaseHelper.LogSqlExecptionErrors(ex, log);

                                    if (ex.Class > 10) // Usefull expection
                                    {
                                        throw new Exception("Error while running update! Look in the log for more details");
                                    }
                                }
							}

							if (bgWorkerDBUpdateStatus.IsBusy && !bgWorkerDBUpdateStatus.CancellationPending)
							{
								bgWorkerDBUpdateStatus.CancelAsync();
							}

							if (intResult != 0)
							{
								throw new Exception(string.Format("Update did not succeed, please look in the log for more info, ErrorCode: {0}", intResult));
							}
						}

						log.InfoFormat("Renaming updated database from: {0} to: {1}", updateDBName, conSB.InitialCatalog);
						System.Threading.Thread.Sleep(10000);
						using (DatabaseHelper dbHelperMaster = new DatabaseHelper(conSbUTLRenameDB.ConnectionString))
						{
							dbHelperMaster.RunSQLCode(string.Format("EXEC UTL_RenameDB '{0}', '{1}'", EscapeSqlString(updateDBName), EscapeSqlString(conSB.InitialCatalog)));
							realDBRenamed = false;
						}
						dbHelperOld.OpenConnection();

						OldBuildNo = NewBuildNo;

						if (dbHelperOld.GetDatabaseBuildNo() < OldBuildNo)
						{
							dbHelperOld.AddBuild(OldBuildNo);
						}

						dbHelperOld.SetBuildPatch(OldBuildNo, 0);


						if (!dbHelperOld.DropDatabase(oldDBName))
						{
							log.WarnFormat("Could not drop database: {0}", oldDBName);
						}
						else
						{
							log.InfoFormat("Drop old database: {0}", oldDBName);
							updateDBCreated = false;
						}

						log.Info("Done Updating Database");
						#endregion Update Database

						if (OldBuildNo > 802068)
						{
							log.Info("Closing System after backend update");
							dbHelperOld.CloseSystem = true;
						}
					} 
					#endregion Backend

					// Old, Can not update those databases, ask for a FennoRel upgrade
					if (OldBuildNo < 7037)
					{
						throw new Exception("FennoRel Update 6 only works for versions above 7037");
					}

					if (PatchData || StaticData)
					{
						if (OldBuildNo != dbHelperOld.GetDatabaseBuildNo())
						{
							throw new InvalidOperationException("You are trying to apply the wrong verion patch or static data to a database, please do a backend update first or take the correct version");
						}

						if (OldBuildNo > 802060)
						{
							PatchWrapper Patch = null;
							if (PatchData)
							{
								log.Info("Downloading Patch Data");
								Patch = UseLocalDataFiles ? new PatchWrapper(LocalDataPatchData, true) : new PatchWrapper(OldBuildNo, ToRelease.BuildPatch);
								log.Info("Patching Database");
								Patch.PatchDatabase(conSB.ConnectionString, true);
							}

							if (StaticData)
							{
								log.Info("Downloading Static Data");
								StaticDataWrapper staticData = UseLocalDataFiles ? new StaticDataWrapper(LocalDataStaticData, true) : new StaticDataWrapper(OldBuildNo, ToRelease.BuildPatch);
								log.Info("Copying Static Data");
								staticData.CopyStaticData(conSB.ConnectionString);
							}

							if (PatchData)
							{
								log.Info("Patching Database");
								Patch.PatchDatabase(conSB.ConnectionString, false);
							}
						}
						else
						{
							if (PatchData)
							{
								log.Info("Downloading Patch Data");
								PatchWrapper Patch = UseLocalDataFiles ? new PatchWrapper(LocalDataPatchData, true) : new PatchWrapper(OldBuildNo, ToRelease.BuildPatch);
								log.Info("Patching Database");
								Patch.PatchDatabase(conSB.ConnectionString, false);
							}

							if (StaticData)
							{
								log.Info("Downloading Static Data");
								StaticDataWrapper staticData = UseLocalDataFiles ? new StaticDataWrapper(LocalDataStaticData, true) : new StaticDataWrapper(OldBuildNo, ToRelease.BuildPatch);
								log.Info("Copying Static Data");
								staticData.CopyStaticData(conSB.ConnectionString);
							}
						}
					}

					#region Frontend
					if (Frontend && OldBuildNo <= 7044)
					{
						//Check if both pack and static is selectet for update. This is still not usefull if the update is a
						//Higher version, and only contains static data.
						if (!(StaticData && PatchData))
						{
							if (!Debugger.IsAttached)
							{
								throw new Exception("You need to select both Pack and Static Data to update the backend");
							}
						}

						string FrontendPath = NewFrontendPath;

						//Get the path from the appropiate basic setting.
						if (String.IsNullOrEmpty(FrontendPath))
						{
							if (dbHelperOld.IsProcutionDatabase())
							{
								FrontendPath = dbHelperOld.GetSysVariable("146");
							}
							else
							{
								UserPromptEventArgs frontendPromptEa = new UserPromptEventArgs("This is not a production database, are you sure you wish to use the basic setting for frontend location?", string.Empty, false, UserPromptEventArgs.PromptType.Unknown);
								OnUserPrompt(frontendPromptEa);
								if (frontendPromptEa.Response)
								{
									FrontendPath = dbHelperOld.GetSysVariable("146");
								}
								else
								{
									throw new Exception("Aborted");
								}
							}
						}

						//If the folder does not exist, create it!
						if (!Directory.Exists(FrontendPath))
						{
							Directory.CreateDirectory(FrontendPath);
						}

						log.Info("Downloading Frontend");
						string patchedFilenName;
						using (FrontendWrapper frontend = UseLocalDataFiles ? new FrontendWrapper(LocalDataFrontend, true) : new FrontendWrapper(OldBuildNo))
						{
							log.Info("Linking Tables");
							frontend.LinkAllTables(conSB.ConnectionString);

							log.Info("Hide all Tables");
							frontend.HideAllTables();

							log.Info("Set connection string in FennoRel");
							frontend.SetConnectionString(WebConfigConnectionString != null ? WebConfigConnectionString : conSB.ConnectionString);

							frontend.SetFrontendReady();

							frontend.SyncPatchNumberWithServer(conSB.ConnectionString);

							patchedFilenName = frontend.FileName;
						}

						//Update the sys vars
						dbHelperOld.SetSysVariable("15", AccessHelper.SQLConnectionStringToAccess(conSB.ConnectionString));
						dbHelperOld.SetSysVariable("BackendConnString", AccessHelper.SQLConnectionStringToAccess(conSB.ConnectionString));

						//Copy the new frontend to the destination directory
						try
						{
							log.Info("Copying Frontend");
							System.IO.File.Copy(patchedFilenName, Path.Combine(FrontendPath, Path.GetFileName(patchedFilenName)), true);
						}
						catch
						{
							throw new Exception(string.Format("Could not copy the frontend from: {0} To: {1}", patchedFilenName, Path.Combine(FrontendPath, "fennorel.mde")));
						}
					}
					else if (Frontend && OldBuildNo > 7044)
					{
						OnUserPrompt(new UserPromptEventArgs("Please note that the Frontend will be skiped, as it does not exist for versions after 7044",string.Empty,true,UserPromptEventArgs.PromptType.Unknown));
					}
					#endregion Frontend

					#region Web Access
					if (WebAccess && OldBuildNo <= 7044)
					{
						string WebAccessPath = NewWebAccessPath;

						//get the path from the appropiate basic setting
						if (String.IsNullOrEmpty(WebAccessPath))
						{
							WebAccessPath = dbHelperOld.GetSysVariable("205");
						}

						if (!Directory.Exists(WebAccessPath))
							throw new Exception("The Web Access path is not valid! Please corret basic setting 205 or set the path manualy.");

						log.Info("Getting Web Access");
						WebAccessWrapper wa = UseLocalDataFiles ? new WebAccessWrapper(LocalDataWebAccess, true) : new WebAccessWrapper(OldBuildNo);

						log.Info("Settng Connection String");
						wa.SetConnectionString(WebConfigConnectionString != null ? WebConfigConnectionString : conSB.ConnectionString);

						log.Info("Copying to destination");
						FileHandling.CopyFilesAndDirectorysInDirectory(wa.FolderName, WebAccessPath);
					}
					else if (WebAccess && OldBuildNo > 7044)
					{
						OnUserPrompt(new UserPromptEventArgs("Please note that the Web Access will be skiped, as it does not exist for versions after 7044",string.Empty,true,UserPromptEventArgs.PromptType.Unknown));
					}
					#endregion Web Access

					#region Silverlight
					if (Silverlight)
					{
						log.Info("Updating Silverlight");


						log.Info("Getting Silverlight");

						var major = int.Parse(OldBuildNo.ToString("D6").Substring(0, 1));
						var minor = int.Parse(OldBuildNo.ToString("D6").Substring(1, 2));
						var build = int.Parse(OldBuildNo.ToString("D6").Substring(3, 3));
						var revision = ToRelease.BuildPatch;

						Version version = new Version(major, minor, build, revision);

						SilverlightWrapper silverlight = UseLocalDataFiles ? new SilverlightWrapper(LocalDataSilverlight, true) : new SilverlightWrapper(version, CacheFolder);


						log.Info("Setting connection string");
						silverlight.SetConnectionString(WebConfigConnectionString != null ? WebConfigConnectionString : conSB.ConnectionString, UseSSLWebConfig);

						log.Info("Generating machine key");
						silverlight.SetMachineKey();

						if (UseSilverlightCDN)
						{
							log.Info("Enabling Silverlight CDN");
							silverlight.EnableCDN();
						}

						if (UseSSLReverseProxy)
						{
							log.Info("Enabling SSL for Reverse proxy configuration");
							silverlight.SetClientSSLForReverseProxy();
						}

						log.Info("Deleting existing files");
						if (Directory.Exists(SilverlightPath))
						{
							foreach (var file in Directory.GetFiles(SilverlightPath))
							{								// Do not delete files which starte with "app_offline" or "mobilelocation"
								if (!Path.GetFileNameWithoutExtension(file).Equals("app_offline", StringComparison.InvariantCultureIgnoreCase) && !Path.GetFileNameWithoutExtension(file).Equals("mobilelocation", StringComparison.InvariantCultureIgnoreCase))
								{
									File.Delete(file);
								}
							}
							foreach (var dirs in Directory.GetDirectories(SilverlightPath))
							{
								Directory.Delete(dirs, true);
							}
						}

						log.Info("Copying to destination");
						FileHandling.CopyFilesAndDirectorysInDirectory(silverlight.FolderName, SilverlightPath);
					}
					#endregion Silverlight

					#region V9 website
					if (UpdateV9)
					{
						log.Info("Updating V9");
				   
						 log.Info("Downloading V9");
						var major = int.Parse(OldBuildNo.ToString("D6").Substring(0, 1));
						var minor = int.Parse(OldBuildNo.ToString("D6").Substring(1, 2));
						var build = int.Parse(OldBuildNo.ToString("D6").Substring(3, 3));
						var revision = ToRelease.BuildPatch;

						Version version = new Version(major, minor, build, revision);

						var V9Package = new FennoRelV9PackageWrapper(version, CacheFolder);
						
						log.Info("Deleting existing files");
						if (Directory.Exists(V9WebsiteDirectory))
						{
							foreach (var file in Directory.GetFiles(V9WebsiteDirectory))
							{								// Do not delete files which starte with "app_offline" or "mobilelocation"
								if (!Path.GetFileNameWithoutExtension(file).Equals("app_offline", StringComparison.InvariantCultureIgnoreCase) && !Path.GetFileNameWithoutExtension(file).Equals("mobilelocation", StringComparison.InvariantCultureIgnoreCase))
								{
									File.Delete(file);
								}
							}
							foreach (var dirs in Directory.GetDirectories(V9WebsiteDirectory))
							{
								Directory.Delete(dirs, true);
							}
						}
						V9Package.ExtractTo(V9WebsiteDirectory, WebConfigConnectionString ?? ConnectionString);
					}
					#endregion


					if (PatchData || Backend)
					{
						log.Info("Sync patch numbers.");
						//Sync the patch numbers in the basic settings
						dbHelperOld.SetBuildPatch(OldBuildNo, ToRelease.BuildPatch);
					}

					#region Optimize and Maintinance
					if (DropAndRestoreDatabase)
					{
						log.Info("Preparing to drop database");
						log.Info("Shrinking database");
						dbHelperOld.RunSQLCode("EXEC UTL_ShrinkDatabase");
						log.Info("Running backup");
						string backupName = dbHelperOld.BackupDatabase();
						if (String.IsNullOrWhiteSpace(backupName))
						{
							throw new Exception("Could not get backup name");
						}
						log.DebugFormat("Backup name: {0}", backupName);

						log.Warn("Dropping database");
						dbHelperOld.SqlConnection.ChangeDatabase("master");
						dbHelperOld.DropDatabase(conSB.InitialCatalog);
						log.Info("Restoring database");
						try
						{
							dbHelperOld.RestoreDatabase(conSB.InitialCatalog, backupName, false);
						}
						catch (Exception ex)
						{
							log.Fatal("COULD NOT RESTORE THE BACKUP", ex);
							throw new Exception("CRITICAL, COULD NOT RESTORE THE DATABASE", ex);
						}
						dbHelperOld.SqlConnection.ChangeDatabase(conSB.InitialCatalog);
					}
					#endregion Optimize and Maintinance

					if (dbHelperOld.CloseSystem == true)
					{
						log.Info("Opening system");
						dbHelperOld.CloseSystem = false;
					}

					log.Info("Run GeneralUpdate");
					dbHelperOld.RunSQLCode("EXEC GenerelUpdate 0");

					if (Silverlight)
					{
						log.Info("Opening website");
						FileHandling.SetAppOnline(true, SilverlightPath);
					}

					if (UpdateV9)
					{
						log.Info("Opening V9 Website");
						FileHandling.SetAppOnline(true, V9WebsiteDirectory);
					}

					if(ReportUpdateToFennoRelSoftware)
					{
						log.Info("Reporting update to FennoRel Software");
						System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding(System.ServiceModel.BasicHttpSecurityMode.Transport);
						FennoRel.VersionReporting.VersionReportingClient vrClient = new FennoRel.VersionReporting.VersionReportingClient(binding, new System.ServiceModel.EndpointAddress("https://reporting.vendor.example/VersionReporting.svc"));
						var major = int.Parse(OldBuildNo.ToString("D6").Substring(0, 1));
						var minor = int.Parse(OldBuildNo.ToString("D6").Substring(1, 2));
						var build = int.Parse(OldBuildNo.ToString("D6").Substring(3, 3));
						var revision = ToRelease.BuildPatch;
						try
						{
							vrClient.ReportVersion(
								major,
								minor,
								build,
								revision,
								dbHelperOld.GetSysVariable("FennoRelSubscriptionKey"),
								dbHelperOld.SQLObjectExist("LicenseValues", "U") ? dbHelperOld.RunSQLCodeScalar<string>("SELECT TOP 1 [Value] FROM LicenseValues WHERE [Key] = 'DisplayName'") : "",
								dbHelperOld.IsProcutionDatabase(),
								dbHelperOld.SqlConnection.Database,
								dbHelperOld.ServerName,
								Environment.MachineName
								);
							vrClient.Close();
						}
						catch (Exception ex)
						{
							vrClient.Abort();
							log.Error(ex);
						}						
					}

					log.Info("Done");
                    e.Result = "Frontend Done, Please run CopyNewFennoRel to test if every thing is working";
					#region Catch Main Try			
				}
			}
			catch (Exception ex)
			{
				log.Fatal("A error occurred", ex);
				if (ex.InnerException != null) log.Fatal("Inner Error", ex.InnerException);

				if (updateDBCreated || realDBRenamed)
				{
					log.Fatal("Trying to rollback database");
				}

				if (updateDBCreated)
				{
					try
					{
						log.FatalFormat("Dropping update database: {0}", updateDBName);

						var conSB = new SqlConnectionStringBuilder(ConnectionString);

						conSB.InitialCatalog = "master";

						using (DatabaseHelper dbHelperMaster = new DatabaseHelper(conSB.ConnectionString))
						{
							if (!dbHelperMaster.DropDatabase(updateDBName))
							{
								log.WarnFormat("Could not drop temp database: {0}", updateDBName);
							}
						}
					}
					catch (Exception exLater)
					{
						log.Fatal("****************************************************");
						log.Fatal("A error occurred, while rolling back database!!!!!! SUPER IMPORTANT ERROR", exLater);
					}
					updateDBCreated = false;
				}

				if (realDBRenamed)
				{
					log.Info("Renaming old database to real name");
					try
					{
						var conSB = new SqlConnectionStringBuilder(ConnectionString);

						var InitialCatalog = conSB.InitialCatalog;
						conSB.InitialCatalog = "master";

						using (DatabaseHelper dbHelperMaster = new DatabaseHelper(conSB.ConnectionString))
						{
							try
							{
								dbHelperMaster.RunSQLCode(string.Format("EXEC UTL_RenameDB '{0}', '{1}'", EscapeSqlString(oldDBName), EscapeSqlString(InitialCatalog)));
							}
							catch (Exception exVeryLater)
							{
								log.Fatal("Could not rename database back! Ultra critical", exVeryLater);
							}
						}
					}
					catch (Exception exLater)
					{
						log.Fatal("****************************************************");
						log.Fatal("A error occurred, while rolling back database!!!!!! SUPER IMPORTANT ERROR", exLater);
					}
					realDBRenamed = false;
				}

				if (!AbortBeforeExecutingUpdateStoredProcedure)
				{
					using (DatabaseHelper dbHelperOld = new DatabaseHelper(ConnectionString))
					{
						log.Info("Opening system");
						dbHelperOld.CloseSystem = false;

						if (Silverlight)
						{
							log.Info("Opening website");
							FileHandling.SetAppOnline(true, SilverlightPath);
						}
					}

					if (UpdateV9)
					{
						log.Info("Opening V9 Website");
						FileHandling.SetAppOnline(true, V9WebsiteDirectory);
					}
				}

				throw ex;
				#endregion Catch Main Try
			}
		}

		void bgWorkerUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bgWorkerDBUpdateStatus.CancelAsync();
			OnRunCompleted(e);
		}



		void bgWorkerDBUpdateStatus_DoWork(object sender, DoWorkEventArgs e)
		{
			if (e.Argument.GetType() != typeof(string))
			{
				throw new Exception("Argument needs to be a connection string");
			}

			var conSB = new SqlConnectionStringBuilder((string)e.Argument);

			//Give the server time to execute the sp 'BackendUpdateExecute'
			System.Threading.Thread.Sleep(10000);

			try
			{
				using (SqlConnection connection = new SqlConnection(conSB.ConnectionString))
				{
					connection.Open();

					int lastRecId = 0;
					SqlCommand cmd = new SqlCommand("SELECT * FROM tmpUpdateProgress WHERE RecId > @LastRecID", connection);
					cmd.Parameters.AddWithValue("LastRecId", lastRecId);

					while (!e.Cancel && !bgWorkerDBUpdateStatus.CancellationPending)
					{
						cmd.Parameters["LastRecId"].Value = lastRecId;
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read() && !e.Cancel && !bgWorkerDBUpdateStatus.CancellationPending)
							{
								log.InfoFormat("SRV: {0}", reader["ExecDescr"].ToString().Trim());
								lastRecId = (int)reader["RecId"];

								if ((bool)reader["RaiseMsg"])
								{
									OnUserPrompt(new UserPromptEventArgs((string)reader["ExecDescr"], "Message from Server", true));
								}
							}
						}

						System.Threading.Thread.Sleep(500);
					}
				}
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Doubles single quotes so a value can be placed inside a SQL string literal
		/// </summary>
		static string EscapeSqlString(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Returns the connection string with the password masked, for logging
		/// </summary>
		static string HideConnectionPassword(string connectionString)
		{
			try
			{
				var builder = new SqlConnectionStringBuilder(connectionString);
				if (!String.IsNullOrEmpty(builder.Password))
				{
					builder.Password = "*****";
				}
				return builder.ConnectionString;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}
}
