/*
 * Runs the bcp wrapper with its executable set to small shell scripts, so the tests see the exact
 * argument list, the exit code and the effect of heavy standard error output without a database.
 * The scripts are written into a temporary folder and made executable with chmod before the
 * wrapper starts them.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using FennoRel.Wrapper;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class BCPWrapperTests
    {
        /// <summary>
        /// Writes an sh script standing in for bcp that saves its arguments, one a line.
        /// </summary>
        private static string ArgumentRecorder(TempFolder folder)
        {
            // printf writes each argument on its own line into args.txt beside the script, so
            // spaces and quotes inside one argument stay within that argument.
            string script = folder.WriteFile("bcp.sh", "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\necho 'Starting copy...'\n");
            // Waiting for chmod to exit makes sure the script is executable before the wrapper
            // runs it.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            return script;
        }

        /// <summary>
        /// Fields in the expected value are separated by a bar, and {0} is replaced by the data
        /// file path. Export passes Out and Import passes In. Integrated security adds -T, while an
        /// SQL login adds -U and -P, and a MaxCopy above zero adds -L with that count. The password
        /// containing a quote, a space and a backslash must still arrive as one argument.
        /// </summary>
        [Theory]
        [InlineData(true, 0, "Orders|Out|{0}|-n|-E|-k|-q|-S|sql 01|-d|FennoRel|-T")]
        [InlineData(false, 500, "Orders|In|{0}|-n|-E|-k|-q|-S|sql 01|-d|FennoRel|-U|fr|-P|p\"4 ss\\|-L|500")]
        public void ExportAndImport_PassQuotedArgumentsToBcp(bool integrated, int maxCopy, string expected)
        {
            using (var folder = new TempFolder())
            {
                var bcp = new BCPWrapper(ArgumentRecorder(folder))
                {
                    ConnectionString = new SqlConnectionStringBuilder
                    {
                        DataSource = "sql 01",
                        InitialCatalog = "FennoRel",
                        IntegratedSecurity = integrated,
                        UserID = integrated ? string.Empty : "fr",
                        Password = integrated ? string.Empty : "p\"4 ss\\"
                    },
                    MaxCopy = maxCopy
                };
                string dataFile = folder.Combine("orders data.dat");

                if (integrated)
                {
                    bcp.Export("Orders", dataFile);
                }
                else
                {
                    bcp.Import("Orders", dataFile);
                }

                string[] args = File.ReadAllLines(folder.Combine("args.txt"));
                Assert.Equal(string.Format(expected, dataFile).Split('|'), args);
            }
        }

        [Fact]
        public void Export_RequiresConnectionString()
        {
            var error = Assert.Throws<Exception>(() => new BCPWrapper("/bin/true").Export("Orders", "orders.dat"));

            Assert.Equal("You have to set the ConnectionString property", error.Message);
        }

        [Fact]
        public void Import_FinishesWhenBcpWritesMuchToStandardError()
        {
            using (var folder = new TempFolder())
            {
                // The script writes 300000 bytes to standard error, more than a pipe buffer
                // usually holds. If the wrapper drained only standard output before reading
                // standard error, the child would block and Import would never return.
                string script = folder.WriteFile("bcp.sh", "#!/bin/sh\necho 'Starting copy...'\nhead -c 300000 /dev/zero | tr '\\0' 'x' >&2\n");
                Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                var bcp = new BCPWrapper(script)
                {
                    ConnectionString = new SqlConnectionStringBuilder("Data Source=sql01;Initial Catalog=FennoRel;Integrated Security=True")
                };

                // Running Import on a task lets the test give up after 30 seconds instead of
                // hanging if the wrapper blocks on the pipes.
                var import = System.Threading.Tasks.Task.Run(() => bcp.Import("Orders", folder.Combine("orders.dat")));

                Assert.True(import.Wait(TimeSpan.FromSeconds(30)), "bcp import did not finish");
            }
        }

        [Fact]
        public void Import_FailsWhenBcpExitsWithError()
        {
            // /bin/false exits with a nonzero code, which Import turns into this error.
            var bcp = new BCPWrapper("/bin/false")
            {
                ConnectionString = new SqlConnectionStringBuilder("Data Source=sql01;Initial Catalog=FennoRel;Integrated Security=True")
            };

            var error = Assert.Throws<Exception>(() => bcp.Import("Orders", "orders.dat"));

            Assert.Equal("Error while running BCP", error.Message);
        }
    }
}
