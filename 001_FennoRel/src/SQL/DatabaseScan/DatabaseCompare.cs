/*
 * Compares two scanned database models by object name and writes a plain-text report of what the
 * source has that the target lacks. Each GetMissing method projects the target's names and keeps
 * the source objects whose name is absent, sorted by name. CompareAndWriteResult builds all five
 * queries, then writes a header, source totals, missing counts and one listing per object kind.
 * The LINQ queries are deferred, so each Count() and ToList() runs the filter again against the
 * current collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using log4net;

namespace FennoRel.SQL.DatabaseScan
{
    public static class DatabaseCompare
    {
        /// <summary>
        /// Matching uses exact, case-sensitive string equality on Name. For example, source tables
        /// A, B, C against target table B returns A then C. The name projection is not
        /// materialized, so Contains walks the target's names once per source table.
        /// </summary>
        public static IEnumerable<Table> GetMissingTables(Database from, Database to)
        {
            var toTableArray = to.Tables.Select(x => x.Name);
            return from.Tables.Where(x => !toTableArray.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<Function> GetMissingFunctions(Database from, Database to)
        {
            var toFunctionArray = to.Functions.Select(x => x.Name);
            return from.Functions.Where(x => !toFunctionArray.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<View> GetMissingViews(Database from, Database to)
        {
            var toViewArray = to.Views.Select(x => x.Name);
            return from.Views.Where(x => !toViewArray.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<Trigger> GetMissingTriggers(Database from, Database to)
        {
            // Triggers from every table are pooled on each side and matched by name alone. A
            // trigger counts as present if any target table has a trigger with that name,
            // whichever table it belongs to.
            var toTriggerArray = to.GetAllTriggers().Select(x => x.Name);
            return from.GetAllTriggers().Where(x => !toTriggerArray.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<UserDefinedType> GetMissingUserDefinedTypes(Database from, Database to)
        {
            var toUserDefinedTypesArray = to.UserDefinedTypes.Select(x => x.Name);
            return from.UserDefinedTypes.Where(x => !toUserDefinedTypesArray.Contains(x.Name)).OrderBy(x => x.Name);
        }

        /// <summary>
        /// scanTime and extraLines are optional and their lines are skipped when absent. Disposing
        /// the StreamWriter at the end of the using block also closes outputStream, so the caller
        /// cannot write to it afterwards.
        /// </summary>
        public static void CompareAndWriteResult(Database from, Database to, Stream outputStream, TimeSpan? scanTime = null, List<string> extraLines = null)
        {
            var missingTables = DatabaseCompare.GetMissingTables(from, to);
            var missingViews = DatabaseCompare.GetMissingViews(from, to);
            var missingFunctions = DatabaseCompare.GetMissingFunctions(from, to);
            var missingTriggers = DatabaseCompare.GetMissingTriggers(from, to);
            var missingUserDefinedTypes = DatabaseCompare.GetMissingUserDefinedTypes(from, to);

            using (StreamWriter writer = new StreamWriter(outputStream))
            {
                // Stamped with local machine time at the moment of writing, not at the start of
                // the scan.
                writer.WriteLine("Scan done at: {0}", DateTime.Now);
                
                if(scanTime.HasValue)
                {
                    writer.WriteLine("Totalt scan time: {0}", scanTime.Value.ToString());
                }

                // Only the source database's connection string is reported.
                writer.WriteLine("Connection string: {0}", from.Connection.SqlConnectionString);

                if (extraLines != null)
                {
                    extraLines.ForEach(x =>
                    {
                        writer.WriteLine(x);
                    });
                }

                writer.WriteLine();

                writer.WriteLine("-----------------------> Summary");
                writer.WriteLine("Total: {0} Tables", from.Tables.Count);
                writer.WriteLine("Total: {0} Views", from.Views.Count);
                writer.WriteLine("Total: {0} Functions", from.Functions.Count);
                writer.WriteLine("Total: {0} Triggers", from.GetAllTriggers().Count());
                writer.WriteLine("Total: {0} User defined types", from.UserDefinedTypes.Count);
                // Sums the five source counts above. GetAllTriggers is called again here rather
                // than reusing the earlier result.
                writer.WriteLine("Total objects: {0}", from.Tables.Count + from.Views.Count + from.Functions.Count + from.GetAllTriggers().Count() + from.UserDefinedTypes.Count);
                writer.WriteLine();

                writer.WriteLine("-----------------------> Missing");
                writer.WriteLine("Missing: {0} Tables", missingTables.Count());
                writer.WriteLine("Missing: {0} Views", missingViews.Count());
                writer.WriteLine("Missing: {0} Functions", missingFunctions.Count());
                writer.WriteLine("Missing: {0} Triggers", missingTriggers.Count());
                writer.WriteLine("Missing: {0} User defined types", missingUserDefinedTypes.Count());
                // Each Count() re-runs its deferred query, so these five filters are evaluated
                // again for the total.
                writer.WriteLine("Total missing: {0}", missingTables.Count() +
                                                       missingViews.Count() +
                                                       missingFunctions.Count() +
                                                       missingTriggers.Count() +
                                                       missingUserDefinedTypes.Count());                
                writer.WriteLine();
                
                writer.WriteLine("-----------------------> Missing tables {0}: (Table name)", missingTables.Count());
                missingTables.ToList().ForEach(x => writer.WriteLine(x.Name));
                writer.WriteLine();
                
                writer.WriteLine("-----------------------> Missing views {0}: (View name)", missingViews.Count());
                missingViews.ToList().ForEach(x => writer.WriteLine(x.Name));
                writer.WriteLine();
                
                writer.WriteLine("-----------------------> Missing Functions {0}: (Function name, Type)", missingFunctions.Count());
                missingFunctions.ToList().ForEach(x => writer.WriteLine("{0} - {1}",x.Name, x.Type));
                writer.WriteLine();

                writer.WriteLine("-----------------------> Missing triggers {0}: (Trigger name, Table name)", missingTriggers.Count());
                // Each line pairs the trigger with the name of its owning table, read through
                // ParentTable.
                missingTriggers.ToList().ForEach(x => writer.WriteLine("{0} - {1}", x.Name, x.ParentTable.Name));
                writer.WriteLine();

                writer.WriteLine("-----------------------> Missing user defined types {0}: (User defined types)", missingUserDefinedTypes.Count());
                missingUserDefinedTypes.ToList().ForEach(x => writer.WriteLine("{0}", x.Name));

            }
        }
    }
}
