using System;
using System.Collections.Generic;
using System.Linq;
using FennoRel.SQL.DatabaseScan;

namespace FennoRel.SQL
{
    /// <summary>
    /// Writes SQL Server scripts: a CREATE TABLE from a reader's schema table, and the script of a
    /// constraint or index read by DatabaseScan.
    /// </summary>
    public static class CodeGenerator
    {
        /// <summary>
        /// Text columns longer than this become nvarchar(max); binary columns longer than 8000
        /// bytes become varbinary(max).
        /// </summary>
        private const int MaxNVarCharLength = 4000;
        private const int MaxVarBinaryLength = 8000;

        /// <summary>
        /// Makes a CREATE TABLE from the rows of a schema table such as the one
        /// OleDbDataReader.GetSchemaTable returns (ColumnName, DataType, ColumnSize,
        /// NumericPrecision, NumericScale, AllowDBNull). Text columns get the collation when one
        /// is given.
        /// </summary>
        public static string ScriptTableCreate(System.Data.DataTable schemaTable, string tableName, string collation)
        {
            List<string> columns = new List<string>();

            foreach (System.Data.DataRow row in schemaTable.Rows)
            {
                string column = string.Format("[{0}] {1}", DatabaseHelper.EscapeIdentifier((string)row["ColumnName"]), GetSQLType(row));

                if ((Type)row["DataType"] == typeof(string) && !string.IsNullOrEmpty(collation))
                    column += " COLLATE " + collation;

                column += (bool)row["AllowDBNull"] ? " NULL" : " NOT NULL";
                columns.Add(column);
            }

            return string.Format("CREATE TABLE [{0}] ({1}{2}{1})", DatabaseHelper.EscapeIdentifier(tableName), Environment.NewLine, string.Join("," + Environment.NewLine, columns));
        }

        private static string GetSQLType(System.Data.DataRow row)
        {
            Type type = (Type)row["DataType"];
            int size = Convert.ToInt32(row["ColumnSize"]);

            if (type == typeof(string))
                return size > MaxNVarCharLength ? "nvarchar(max)" : string.Format("nvarchar({0})", size);
            if (type == typeof(byte[]))
                return size > MaxVarBinaryLength ? "varbinary(max)" : string.Format("varbinary({0})", size);
            if (type == typeof(decimal))
                return string.Format("decimal({0},{1})", Convert.ToInt32(row["NumericPrecision"]), Convert.ToInt32(row["NumericScale"]));
            if (type == typeof(bool))
                return "bit";
            if (type == typeof(byte))
                return "tinyint";
            if (type == typeof(short))
                return "smallint";
            if (type == typeof(int))
                return "int";
            if (type == typeof(long))
                return "bigint";
            if (type == typeof(float))
                return "real";
            if (type == typeof(double))
                return "float";
            if (type == typeof(DateTime))
                return "datetime";
            if (type == typeof(Guid))
                return "uniqueidentifier";

            throw new NotSupportedException(string.Format("Column {0} has a type with no SQL Server type: {1}", row["ColumnName"], type));
        }

        /// <summary>
        /// A primary key or default becomes ALTER TABLE ... ADD CONSTRAINT; a unique or
        /// nonclustered index becomes CREATE INDEX with its INCLUDE columns and filter.
        /// </summary>
        public static string GeneratedConstraintScript(Constraint constraint)
        {
            string table = DatabaseHelper.EscapeIdentifier(constraint.Table.Name);
            string name = DatabaseHelper.EscapeIdentifier(constraint.Name);

            if (constraint is PrimaryKeyConstraint)
                return string.Format("ALTER TABLE [{0}] ADD CONSTRAINT [{1}] PRIMARY KEY ({2})", table, name, ColumnList(constraint.Columns));

            if (constraint is DefaultConstraint)
                return string.Format("ALTER TABLE [{0}] ADD CONSTRAINT [{1}] DEFAULT {2} FOR {3}", table, name, ((DefaultConstraint)constraint).Value, ColumnList(constraint.Columns));

            string kind;
            if (constraint is UniqueConstraint)
                kind = "UNIQUE NONCLUSTERED";
            else if (constraint is NonClustredConstraint)
                kind = "NONCLUSTERED";
            else
                throw new NotSupportedException("No script for constraint type: " + constraint.GetType().Name);

            string script = string.Format("CREATE {0} INDEX [{1}] ON [{2}] ({3})", kind, name, table, ColumnList(constraint.Columns));

            if (constraint.Includes.Count > 0)
                script += string.Format(" INCLUDE ({0})", ColumnList(constraint.Includes));

            if (!string.IsNullOrEmpty(constraint.FilterDefinition))
                script += " WHERE " + constraint.FilterDefinition;

            return script;
        }

        private static string ColumnList(IEnumerable<Column> columns)
        {
            return string.Join(", ", columns.Select(c => "[" + DatabaseHelper.EscapeIdentifier(c.Name) + "]"));
        }
    }
}
