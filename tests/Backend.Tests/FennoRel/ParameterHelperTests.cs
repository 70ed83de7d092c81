/*
 * Tests ParameterHelper as a typed parameter table. Parameters are declared with a name, help
 * text, type and optional default, then set from strings and read back as typed values. Declared
 * gives every test the same two parameters: a string Job without a default and an int Port with
 * default 1433.
 */
using System;
using System.IO;
using FennoRel.CommandLine;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class ParameterHelperTests
    {
        private static ParameterHelper Declared()
        {
            var helper = new ParameterHelper();
            helper.AddParamter("Job", "Job to run", typeof(string));
            helper.AddParamter("Port", "Server port", typeof(int), 1433);
            return helper;
        }

        [Fact]
        public void SetParamterValue_ConvertsValueToDeclaredTypeAndMatchesNameIgnoringCase()
        {
            ParameterHelper helper = Declared();
            // The default can be read before any value is set.
            Assert.Equal(1433, helper.GetParamter<int>("Port"));

            helper.SetParamterValue("job", "update");
            // Names match in any case, and "5000" is converted to the declared Int32.
            helper.SetParamterValue("PORT", "5000");

            Assert.Equal("update", helper.GetParamter<string>("Job"));
            Assert.Equal(5000, helper.GetParamter<int>("port"));
            // Reading an undeclared name returns null, while setting one throws in the next test.
            Assert.Null(helper.GetParamter<string>("Unknown"));
        }

        [Fact]
        public void TypeChecks_RejectUnknownNamesAndOtherTypes()
        {
            ParameterHelper helper = Declared();

            Assert.Throws<InvalidOperationException>(() => helper.SetParamterValue("Unknown", "x"));
            Assert.Throws<FormatException>(() => helper.SetParamterValue("Port", "many"));
            // Reading needs the declared type: an int parameter cannot be read as long.
            Assert.Throws<InvalidCastException>(() => helper.GetParamter<long>("Port"));
            // A default must already have the declared type, so the long 5 for an int parameter is
            // refused.
            Assert.Throws<InvalidCastException>(() => helper.AddParamter("Count", "Rows", typeof(int), 5L));
            Assert.Throws<InvalidCastException>(() => helper.AddParamter("Data", "Input", typeof(Stream), new MemoryStream()));
        }

        [Fact]
        public void PrintConsoleHelpText_WritesOneLinePerParameter()
        {
            ParameterHelper helper = Declared();
            // Console.Out is restored in finally, so a failing call does not leave the process
            // writing into the StringWriter.
            TextWriter saved = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                helper.PrintConsoleHelpText();
            }
            finally
            {
                Console.SetOut(saved);
            }

            // Other tests may write to the console meanwhile, so each line is looked for alone.
            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Each line is the name, " = ", the type's short name, a space, two tabs and the help
            // text.
            Assert.Contains("Job = String \t\tJob to run", lines);
            Assert.Contains("Port = Int32 \t\tServer port", lines);
        }
    }
}
