/*
 * Example host of the back end: it reads /name value arguments with FennoRel's ParameterHelper,
 * logs to the console with log4net and runs the job named by /Job, doing what the agent or update
 * program that hosts each part does and no more.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CalendarSync;
using ContactsSync;
using FennoRel.CommandLine;
using FennoRel.StorageService.ServiceModel;
using FennoRel.Update;
using log4net;
using log4net.Config;
using ServiceStack.Text;

namespace Backend.Example
{
    public class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        public static int Main()
        {
            // Gives log4net a console appender on the root logger, so this class and the loggers
            // handed to Facade and Engine below all print to the console; it has to run before
            // anything logs.
            BasicConfigurator.Configure();

            var parameters = new ParameterHelper();
            parameters.AddParamter("Job", "calendarsync, contactssync, update or storage", typeof(string));
            parameters.AddParamter("ConnectionString", "SQL Server connection string (calendarsync, contactssync, update)", typeof(string));
            // The -2 and 52 given here describe a window from two weeks before this week to 52
            // weeks after it.
            parameters.AddParamter("StartWeek", "First week of the calendar window, from this week (calendarsync)", typeof(int), -2);
            parameters.AddParamter("EndWeek", "Last week of the calendar window, from this week (calendarsync)", typeof(int), 52);
            parameters.AddParamter("AgentId", "Id of the agent that runs the sync (calendarsync)", typeof(int), 0);
            parameters.AddParamter("BuildNo", "Build to update to (update)", typeof(int), 0);
            parameters.AddParamter("BuildPatch", "Patch of that build (update)", typeof(int), 0);
            parameters.AddParamter("Backend", "Update the database to a new build (update)", typeof(bool), false);
            parameters.AddParamter("PatchData", "Apply the patch data (update)", typeof(bool), false);
            parameters.AddParamter("StaticData", "Apply the static data (update)", typeof(bool), false);
            parameters.AddParamter("UseLocalDataFiles", "Take the packages from the files below, not from the web (update)", typeof(bool), false);
            parameters.AddParamter("LocalDataUpdatePackList", "Update pack list file (update)", typeof(string));
            parameters.AddParamter("LocalDataUpdatePack", "Update package file (update)", typeof(string));
            parameters.AddParamter("LocalDataPatchData", "Patch data file (update)", typeof(string));
            parameters.AddParamter("LocalDataStaticData", "Static data file (update)", typeof(string));
            parameters.AddParamter("VirtualDirectory", "Virtual directory of the storage service (storage)", typeof(string));
            parameters.AddParamter("DirectoryPath", "Directory inside the virtual directory (storage)", typeof(string));
            parameters.ReadArgsFromProgram();

            string job = parameters.GetParamter<string>("Job");
            string connectionString = parameters.GetParamter<string>("ConnectionString");

            try
            {
                // A missing /Job gives null, which becomes an empty string and falls to the
                // default branch. Matching ignores case, so /Job CalendarSync selects the calendar
                // sync.
                switch ((job ?? string.Empty).ToLowerInvariant())
                {
                    case "calendarsync":
                        // The keys are the enum values cast to int (CalendarStartWeek is 0,
                        // CalendarEndWeek is 1). The week counts go in as text, so the default
                        // start week arrives as "-2".
                        var calendarParameters = new Dictionary<int, string>
                        {
                            { (int)CalendarParameter.CalendarStartWeek, parameters.GetParamter<int>("StartWeek").ToString() },
                            { (int)CalendarParameter.CalendarEndWeek, parameters.GetParamter<int>("EndWeek").ToString() }
                        };
                        var facade = new Facade(connectionString, calendarParameters, parameters.GetParamter<int>("AgentId"));
                        // The logger is set after construction and before Run, so the work done in
                        // Run can log to it.
                        facade.Log = LogManager.GetLogger(typeof(Facade));
                        // The format d prints the short date pattern of the current culture.
                        log.InfoFormat("Calendar sync from {0:d} to {1:d}", facade.StartDate, facade.EndDate);
                        facade.Run();
                        break;

                    case "contactssync":
                        var engine = new Engine();
                        engine.Log = LogManager.GetLogger(typeof(Engine));
                        engine.Run(connectionString);
                        break;

                    case "update":
                        // The update job returns its own exit code and skips the return 0 at the
                        // end of Main.
                        return RunUpdate(parameters, connectionString);

                    case "storage":
                        // The storage job only builds a request and prints it; no service is
                        // called.
                        var request = new DirectoryInfoRequest
                        {
                            VirtualDirectory = parameters.GetParamter<string>("VirtualDirectory"),
                            DirectoryPath = parameters.GetParamter<string>("DirectoryPath")
                        };
                        // The printed path takes the request type name, so this line prints POST
                        // /json/reply/DirectoryInfoRequest.
                        Console.WriteLine("POST /json/reply/{0}", request.GetType().Name);
                        Console.WriteLine(JsonSerializer.SerializeToString(request));
                        break;

                    default:
                        // Both a missing and an unknown job print the help text and end with exit
                        // code 1.
                        parameters.PrintConsoleHelpText();
                        return 1;
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown on this thread end up here. Errors of the asynchronous update
                // are not thrown here; they arrive in RunCompleted inside RunUpdate.
                log.Error(job + " failed: " + ex.Message, ex);
                return 1;
            }

            return 0;
        }

        private static int RunUpdate(ParameterHelper parameters, string connectionString)
        {
            // BuildNo and BuildPatch together name the release, and both are 0 when not given.
            var release = new UpdatePackListWrapper.UpdatePackRelease
            {
                BuildNo = parameters.GetParamter<int>("BuildNo"),
                BuildPatch = parameters.GetParamter<int>("BuildPatch")
            };

            var update = new FullUpdateWrapper(connectionString, release)
            {
                Backend = parameters.GetParamter<bool>("Backend"),
                PatchData = parameters.GetParamter<bool>("PatchData"),
                StaticData = parameters.GetParamter<bool>("StaticData"),
                UseLocalDataFiles = parameters.GetParamter<bool>("UseLocalDataFiles"),
                LocalDataUpdatePackList = parameters.GetParamter<string>("LocalDataUpdatePackList"),
                LocalDataUpdatePack = parameters.GetParamter<string>("LocalDataUpdatePack"),
                LocalDataPatchData = parameters.GetParamter<string>("LocalDataPatchData"),
                LocalDataStaticData = parameters.GetParamter<string>("LocalDataStaticData")
            };

            update.UserPrompt += (sender, e) =>
            {
                Console.WriteLine(e.Message);
                Console.Write("Continue? (y/n) ");
                // The answer is yes only for y or Y, and spaces around it are trimmed. At the end
                // of input ReadLine gives null, which becomes an empty string, so the answer is
                // no.
                e.Response = string.Equals((Console.ReadLine() ?? string.Empty).Trim(), "y", StringComparison.OrdinalIgnoreCase);
            };

            // StartWorkAsync returns before the work ends. exitCode and the event are shared with
            // the handler below, and Main blocks on the event until that handler has set the
            // result.
            int exitCode = 0;
            var completed = new ManualResetEvent(false);
            update.RunCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    log.Error("Update failed: " + e.Error.Message, e.Error);
                    // Any error reported by the update changes the exit code from 0 to 1.
                    exitCode = 1;
                }
                else
                {
                    log.Info("Update finished: " + e.Result);
                }
                // The event is set in both branches. If it were set only on success, WaitOne below
                // would never return after a failed update.
                completed.Set();
            };

            log.InfoFormat("Updating to {0}", release.DisplayText);
            update.StartWorkAsync();
            // WaitOne has no timeout and returns only once RunCompleted has run.
            completed.WaitOne();
            return exitCode;
        }
    }
}
