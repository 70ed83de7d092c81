/*
 * Runs one sync pass over resource rows that have both an import user and an import password.
 * Before any sync it sets the connection string and admin server URL as static state on Exchange.
 * Rows that are active and under the failed-login limit go to the provider chosen by
 * CalendarImportType. A 401 goes to LoginFailed, which raises the row's counter and, at the limit,
 * posts a conversation and resets the sync action. A single SubmitChanges at the end saves all
 * tracked row changes.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using log4net;
using CalendarSync;
using System.Net;
using ContactsSync.Helper;
using ContactsSync.Provider;
using System.Globalization;
using Independentsoft.Exchange;


namespace ContactsSync
{
    public class Engine
    {
        public ILog Log;

        public void Run(string connectionString)
        {
            var ressList = new List<Ress>();

            // get data
            using (var conn = new DataClassesDataContext(connectionString))
            {
                Console.Clear();
                // The ?? treats null user or password like empty; ToList runs the query while the
                // context is still open.
                ressList.AddRange(conn.Resses.Where(x => (x.CalendarImportUser ?? "") != string.Empty && (x.CalendarImportPassword ?? string.Empty) != string.Empty).ToList());

                Exchange.ConnectionString = connectionString;
                Exchange.AdminServerUrl = conn.GetSysVal("878");

                // int.Parse throws if the system value is missing or not an integer, which ends
                // the run before any row is synced.
                int maxFailedCount = int.Parse(conn.GetSysVal("877"));

                // A row whose counter has reached the limit is skipped on later runs; with a limit
                // of 3, counts 0 to 2 sync and 3 does not.
                foreach (var ress in ressList.Where(x => x.RessAktiv && x.CalendarImportFailedLoginAttemptCount < maxFailedCount))
                {
                    try
                    {
                        switch ((ProviderType)ress.CalendarImportType)
                        {
                            case ProviderType.ExhangeProvider:
                                Exchange.Sync(ress);
                                break;

                            case ProviderType.GmailProvider:
                                break;
                        }
                    }
                    catch (WebException ex)
                    {
                        var response = ex.Response as HttpWebResponse;
                        // The status code is checked only when a response exists, so the message
                        // text is checked as well.
                        if (ex.Message.Contains("(401) Unauthorized") || (response != null && response.StatusCode == HttpStatusCode.Unauthorized))
                        {
                            LoginFailed(ress, conn);
                        }
                        else if (Log != null)
                        {
                            Log.Error("Contact sync failed for " + ress.CalendarImportUser, ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions are only printed, so the loop goes on to the next row.
                        Console.WriteLine(ex.ToString());
                    }
                }
                // This saves every counter increment and sync action change made in LoginFailed
                // during the loop.
                conn.SubmitChanges();
            }
        }


        private void LoginFailed(Ress ress, DataClassesDataContext conn)
        {
            // Example: a limit of 3 and a count of 2 become 3 here, so 3 <= 3 posts the message
            // below.
            ress.CalendarImportFailedLoginAttemptCount = ress.CalendarImportFailedLoginAttemptCount + 1;

            // The limit is read again instead of passed in, so it comes from the same system value
            // as the filter in Run.
            int maxFailedCount = int.Parse(conn.GetSysVal("877"));

            if (maxFailedCount <= ress.CalendarImportFailedLoginAttemptCount)
            {
                string conversationTEXT = "Contact sync and Calendar import has been disabled for your account until you change username, password or server because of to many failed login attempts."
                    + Environment.NewLine + Environment.NewLine + "These settings can be changed from the my settings sidebar";
                int? conversationTEXTTYP = 7;
                int? conversationTYP1 = null;

                // these are no longer in use in Exchange
                int? conversationADRESSEID = null;
                int? conversationJOBID = null;

                const bool conversationSYSTEX = true;

                const bool conversationAKTIV = false;

                const string conversationERSTELLTVON = "ContactSyncMaxFailedLoginAttempt";

                const bool conversationSYSKONV = false;
                const bool conversationPRIVAT = true;

                // not used
                DateTime? conversationTERMINBeginn = null;
                DateTime? conversationTERMINEnde = null;

                int? conversationIDNEW = null;

                conn.ConversationsAdd(ress.RessID, conversationTEXT, ref conversationTEXTTYP,
                    ref conversationTYP1, ref conversationADRESSEID, ref conversationJOBID, conversationSYSTEX,
                    conversationAKTIV, null, conversationPRIVAT, conversationERSTELLTVON, conversationSYSKONV,
                    conversationSYSTEX, ref conversationIDNEW, conversationTERMINBeginn, conversationTERMINEnde);

                ress.CalendarImportSyncAction = 0;
            }
        }
    }
}
