/*
 * Finds every resource set up for calendar import and runs an Exchange or Gmail sync for each one,
 * all inside a single data context. The constructor turns two week counts into a date window
 * relative to today. That window, a list of categories to ignore, a time-zone offset and the agent
 * id are passed to each provider. Before each run, the current resource and a new session id are
 * put into the static Logger, so log rows and the success flag attach to that resource. Credential
 * errors count toward a lockout through LoginFailed, other errors clear the stored sync key, and
 * changes are saved after every resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalendarSync.Base;
using CalendarSync.Help;
using CalendarSync.Provider;
using Google.GData.Client;
using log4net;
using CalendarSync.Properties;
using log4net.Config;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace CalendarSync
{
    public class Facade
    {
        /// <summary>
        /// Both nullable backing fields have fallbacks in their getters, so StartDate and EndDate
        /// never return null.
        /// </summary>
        private DateTime? startDate;
        private DateTime? endDate;
        private string connectionString;
        private ILog log;
        /// <summary>
        /// Setting Log also hands the same logger to the static Logger, so both classes write to
        /// one log4net output.
        /// </summary>
        public ILog Log { get { return log; } set { log = value; Logger.Log4Net = log; } }
        private int agentId;

        /// <summary>
        /// The dictionary must contain both week keys, or the indexer throws KeyNotFoundException.
        /// A value that does not parse leaves its week count at 0, which puts that end of the
        /// window at today.
        /// </summary>
        public Facade(string connectionString, Dictionary<int, string> paramters,int agentId)
        {
            ConnectionString = connectionString;
            this.agentId = agentId;
            var startWeek = 0;
            var endWeek = 0;
            int.TryParse(paramters[(int)CalendarParameter.CalendarStartWeek], out startWeek);
            int.TryParse(paramters[(int)CalendarParameter.CalendarEndWeek], out endWeek);

            // For example, startWeek -2 gives midnight 14 days ago and endWeek 52 gives midnight
            // 364 days ahead. Both are measured from today's date at midnight.
            StartDate =
                DateTime.Now.Date.AddDays(startWeek*7);

            EndDate = DateTime.Now.Date.AddDays(endWeek*7);
            
        }

        public string ConnectionString
        {
            set { connectionString = value; }
            get { return connectionString; }
        }


        public DateTime? EndDate
        {
            // The fallback applies only if null is assigned after construction, because the
            // constructor always sets both dates.
            get { return (endDate ?? (DateTime.Now.AddDays(364).Date)); }
            set { endDate = value; }
        }

        public DateTime? StartDate
        {
            get { return (startDate ?? (DateTime.Now.AddDays(-14).Date)); }
            set { startDate = value; }
        }


        public void Run()
        {
            // If no connection string was given, the one from application settings is used.
            if (string.IsNullOrEmpty(ConnectionString)) ConnectionString = Settings.Default.wbMasterConnectionString;

            var resses = new List<Ress>();
            Exchange exchangeProvider;
            Gmail gmailProvider;

            
            using (var conn = new FennoRelDataContext(ConnectionString))
            {
                // Inactive resources pass the SQL filter here and are left out by the second
                // filter in the loop. ToList loads the resources up front, so the loop works on a
                // fixed list while the same context saves changes.
                resses.AddRange(conn.Resses.Where(x => x.CalendarImportUser != string.Empty && x.CalendarImportPassword != string.Empty && x.CalendarImportSyncAction != 0 && x.Emp != null && (x.Emp.DomainLoginName != string.Empty)).ToList());
                // The value stored under this key is split on ';' into category names. If there is
                // no value, the list is empty.
                var ignoreCats = conn.GetSysVal("575").ConvertToList();
                var defaultTimeZoneOffset = new decimal(0);
                // If the value is missing or does not parse, the default offset stays 0.
                decimal.TryParse(conn.GetSysVal("862"), out defaultTimeZoneOffset);
                // int.Parse throws if this value is missing or not numeric, and that ends Run
                // before any resource is processed.
                var maxFailedLoginAttempts = int.Parse(conn.GetSysVal("877"));
                
                // This second filter, applied in memory, also requires the resource to be active.
                // It skips any resource whose failed-login count has reached the maximum.
                foreach (var ress in resses.Where(x => x.CalendarImportSyncAction != 0 && x.RessAktiv && x.CalendarImportFailedLoginAttemptCount < maxFailedLoginAttempts))
                {
                    // Logger keeps this state in static fields, and Log reads Ress.RessID. So all
                    // three values must be set before the first Logger.Log call for this resource.
                    Logger.Ress = ress;
                    Logger.SessionId = Guid.NewGuid().ToString();
                    Logger.ConnectionString = ConnectionString;
                    try
                    {
                        // The flag starts as true, and Logger.Log switches it to false whenever it
                        // is given an exception.
                        ress.CalenderImportLastSyncSuccessful = true;
                        Logger.Log("Start", null);
                        // A null import type is treated as 0. A type that matches neither case
                        // only logs the start and finish messages.
                        switch ((ProviderType) (ress.CalendarImportType ?? 0))
                        {
                            case ProviderType.ExhangeProvider:
                                exchangeProvider = new Exchange
                                                           {
                                                               IgnoreCats = ignoreCats,
                                                               ConnectionString = ConnectionString,
                                                               Ress = ress,
                                                               StartDate = StartDate,
                                                               EndDate = EndDate,
                                                               AgentId = agentId,
                                                               Offset = (ress.CalendarImportTimeZoneOffset ?? defaultTimeZoneOffset),

                                                           };
                                exchangeProvider.Run();
                                break;
                            case ProviderType.GmailProvider:
                                gmailProvider = new Gmail
                                                            {
                                                                IgnoreCats = ignoreCats,
                                                                ConnectionString = ConnectionString,
                                                                Ress = ress,
                                                                StartDate = StartDate,
                                                                EndDate = EndDate,
                                                                AgentId = agentId,
                                                                Offset = (ress.CalendarImportTimeZoneOffset ?? defaultTimeZoneOffset),
                                                            };
                                gmailProvider.Run();
                                break;
                        }
                        Logger.Log("Succesfull finish", null);
                    }
                    catch (InvalidCredentialsException)
                    {
                        // Failed logins are counted rather than logged as errors, so repeated
                        // failures eventually disable the import.
                        LoginFailed(ress, conn);
                        
                    }

                    catch (System.Net.WebException exc)
                    {
                        // A 401 is recognised either by the exact message text or by the HTTP
                        // status code on the response.
                        if(exc.Message == "The remote server returned an error: (401) Unauthorized." || (exc.Response is System.Net.HttpWebResponse && ((System.Net.HttpWebResponse)exc.Response).StatusCode == System.Net.HttpStatusCode.Unauthorized))
                        {
                            // Username or password wrong
                            LoginFailed(ress, conn);
                        }
                        else
                        {
                            Logger.Log("Finish, but with error", exc);
                            // For errors other than 401, the stored sync key is cleared, so the
                            // next run starts without it.
                            ress.CalendarImportLastSyncKey = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Finish, but with error", e);
                        ress.CalendarImportLastSyncKey = null;
                        
                    }
                    finally
                    {
                        try
                        {
                            // This block runs for every resource whatever the outcome. It stamps
                            // the last sync time and saves all pending changes, such as the
                            // counter, the flags and the sync key.
                            exchangeProvider = null;
                            gmailProvider = null;
                            ress.CalendarImportLastSync = DateTime.Now;
                            conn.SubmitChanges();
                        }
                        catch(ChangeConflictException conflicts)
                        {
                            Console.WriteLine(conflicts.Message);

                            // Each conflicting object is cast to Ress. KeepChanges keeps this
                            // run's values over the database values, and then the changes are
                            // submitted again. A second conflict escapes the finally block and
                            // ends the loop.
                            foreach (ObjectChangeConflict occ in conn.ChangeConflicts)
                            {
                                
                                MetaTable metatable = conn.Mapping.GetTable(occ.Object.GetType());
                                Ress entityInConflict = (Ress) occ.Object;
                                Console.WriteLine("Table name: {0}", metatable.TableName);
                                Console.Write("Customer ID: ");
                                Console.WriteLine(entityInConflict.RessID);
                                occ.Resolve(RefreshMode.KeepChanges);
                            }
                            conn.SubmitChanges();


                        }
                        
                    }

                }

            }
        }

        /// <summary>
        /// Adds one failed attempt and compares the new count with the maximum read again from the
        /// settings store. For example, with a maximum of 3, a count of 2 becomes 3, which posts a
        /// notice to the resource and sets the sync action to 0. A sync action of 0 removes the
        /// resource from both filters in Run.
        /// </summary>
        private void LoginFailed(Ress ress, FennoRelDataContext conn)
        {
            ress.CalendarImportFailedLoginAttemptCount++;
            var maxFailedLoginAttempts = int.Parse(conn.GetSysVal("877"));
            if (maxFailedLoginAttempts <= ress.CalendarImportFailedLoginAttemptCount)
            {
                string txt =
                    "Calendar import has been disabled for your account until you change username, password or server because of to many failed login attempts.";
                txt += Environment.NewLine + Environment.NewLine;
                txt += "These settings can be changed from the my settings sidebar";

                int? refType = 7;
                int? refId = null;
                int? groupId = null;
                int? conversationId = null;
                int? resultId = null;
                // The ref arguments are prepared as local nullable variables, because
                // ConversationsAdd requires ref variables for them.
                conn.ConversationsAdd(ress.RessID, txt, ref refType, ref refId, ref groupId, ref conversationId, true, false, null, true,
                                      "CalendarImportMaxFailedLoginAttempt", false, true, ref resultId);
                ress.CalendarImportSyncAction = 0;
            }
        }
    }
}
