/*
 * Runs the bcp command-line tool to copy a table to or from a native-format data file, with
 * server, database and login taken from a SqlConnectionStringBuilder. ConnectionString must be set
 * before Export or Import, or building the arguments throws. When MaxCopy is positive it is passed
 * as the -L limit. The tool's output is logged as error or debug text, with the password masked in
 * the logged command line, and a positive exit code becomes an exception.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace FennoRel.Wrapper
{
    public class BCPWrapper
    {
        public enum Command { In, Out };

        private static readonly ILog log = LogManager.GetLogger(typeof(BCPWrapper));
        /// <summary>
        /// The default is the bare file name, so the tool is found through the system search path.
        /// </summary>
        private const string BCPFilename = "bcp.exe";

        public string BCPPath { get; set; }
        public SqlConnectionStringBuilder ConnectionString { get; set; }
        public int MaxCopy { get; set; }

        public BCPWrapper()
            : this(BCPFilename)
        {
        }

        public BCPWrapper(string bcpPath)
        {
            this.BCPPath = bcpPath;
        }

        public void Export(string table, string filename)
        {
            RunApplication(BCPPath, CreateArguments(table, Command.Out, filename, this.MaxCopy));
        }

        public void Import(string table, string filename)
        {
            RunApplication(BCPPath, CreateArguments(table, Command.In, filename, this.MaxCopy));
        }

        protected void RunApplication(string program, string arguments)
        {
            using (Process bcp = new Process())
            {
                bcp.StartInfo.Arguments = arguments;
                bcp.StartInfo.FileName = program;
                bcp.StartInfo.RedirectStandardError = true;
                bcp.StartInfo.RedirectStandardOutput = true;
                bcp.StartInfo.CreateNoWindow = true;
                bcp.StartInfo.UseShellExecute = false;
                bcp.Start();
                // Standard error is read alongside, so that neither pipe can fill up while the other is read to its end.
                var standardError = bcp.StandardError.ReadToEndAsync();
                // Standard output is drained while the process runs; ReadToEnd blocks until the
                // stream closes, so the loop usually runs its body once.
                while (!bcp.HasExited)
                {
                    if (!bcp.StandardOutput.EndOfStream)
                    {
                        ProcessOutput(bcp.StandardOutput.ReadToEnd());
                    }
                }
                ProcessOutput(bcp.StandardOutput.ReadToEnd());
                ProcessOutput(standardError.Result);
                // Exit codes of zero or below count as success.
                if (bcp.ExitCode > 0)
                {
                    throw new Exception("Error while running BCP");
                }
            }
        }

        protected void ProcessOutput(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // A whole block of output is classed by how it starts: text beginning with Error
                // is logged as an error, anything else as debug.
                if (text.StartsWith("Error"))
                {
                    log.Error(text);
                }
                else
                {
                    log.Debug(text);
                }
            }
        }

        protected string CreateArguments(string from, Command command, string datafile, int maxCopy=0)
        {
            if (this.ConnectionString == null)
            {
                throw new Exception("You have to set the ConnectionString property");
            }
            // Fixed bcp flags: -n native format, -E keep identity values, -k keep nulls, -q quoted
            // identifiers; e.g. table dbo.T with Out gives "dbo.T" Out "file" -n -E -k -q.
            string arguments = string.Format(@"{0} {1} {2} -n -E -k -q",
                QuoteArgument(from), command, QuoteArgument(datafile));

            string passwordArgument = string.Empty;
            arguments += string.Format(@" -S {0}", QuoteArgument(ConnectionString.DataSource));
            arguments += string.Format(@" -d {0}", QuoteArgument(ConnectionString.InitialCatalog));
            if (ConnectionString.IntegratedSecurity)
            {
                arguments += " -T";
            }
            else
            {
                arguments += string.Format(@" -U {0}", QuoteArgument(ConnectionString.UserID));
                // The password part is kept separately, so the log line can replace it with
                // asterisks.
                passwordArgument = string.Format(@" -P {0}", QuoteArgument(ConnectionString.Password));
                arguments += passwordArgument;
            }
            if (maxCopy > 0)
            {
                arguments += string.Format(@" -L {0}", maxCopy);
            }

            log.Debug(string.IsNullOrEmpty(passwordArgument) ? arguments : arguments.Replace(passwordArgument, " -P ****"));

            return arguments;
        }

        /// <summary>
        /// Quotes one argument by Windows command-line rules. Backslashes before a quote are
        /// doubled and the quote is escaped, and trailing backslashes are doubled so they cannot
        /// escape the closing quote. E.g. a"b becomes "a\"b" and C:\dir\ becomes "C:\dir\\". Null
        /// or empty gives "" so that the argument keeps its place.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

    }
}
