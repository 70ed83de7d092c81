/*
 * Tests the SQL generator in three parts: CREATE TABLE scripts built from a schema table, ALTER
 * TABLE and CREATE INDEX scripts for each constraint kind, and reading a table's columns from a
 * dbml document. Schema rows are filled in by hand. The expected scripts are assembled with
 * Environment.NewLine, so they match the generator's line breaks on any platform.
 */
using System;
using System.Xml;
using FennoRel.SQL;
using FennoRel.SQL.DatabaseScan;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class CodeGeneratorTests
    {
        private const string Collation = "Latin1_General_CI_AS";

        /// <summary>
        /// A schema table with the columns OleDbDataReader.GetSchemaTable gives.
        /// </summary>
        private static System.Data.DataTable SchemaTable()
        {
            var schema = new System.Data.DataTable();
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("DataType", typeof(Type));
            schema.Columns.Add("ColumnSize", typeof(int));
            schema.Columns.Add("NumericPrecision", typeof(short));
            schema.Columns.Add("NumericScale", typeof(short));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            return schema;
        }

        /// <summary>
        /// Builds the expected CREATE TABLE text. Columns are joined by a comma and a newline, and
        /// the closing parenthesis sits on a line of its own.
        /// </summary>
        private static string Create(params string[] columns)
        {
            return "CREATE TABLE [Orders] (" + Environment.NewLine + string.Join("," + Environment.NewLine, columns) + Environment.NewLine + ")";
        }

        /// <summary>
        /// Large text sizes such as 536870910 and binary sizes such as 1073741823 become max.
        /// Decimal ignores the column size and takes the row's precision 18 and scale 4. Only
        /// string columns get a COLLATE clause, and AllowDBNull chooses between NULL and NOT NULL.
        /// </summary>
        [Theory]
        [InlineData(typeof(string), 50, true, "nvarchar(50) COLLATE Latin1_General_CI_AS NULL")]
        [InlineData(typeof(string), 536870910, false, "nvarchar(max) COLLATE Latin1_General_CI_AS NOT NULL")]
        [InlineData(typeof(byte[]), 510, true, "varbinary(510) NULL")]
        [InlineData(typeof(byte[]), 1073741823, true, "varbinary(max) NULL")]
        [InlineData(typeof(decimal), 16, false, "decimal(18,4) NOT NULL")]
        [InlineData(typeof(bool), 2, false, "bit NOT NULL")]
        [InlineData(typeof(byte), 1, true, "tinyint NULL")]
        [InlineData(typeof(short), 2, true, "smallint NULL")]
        [InlineData(typeof(int), 4, false, "int NOT NULL")]
        [InlineData(typeof(long), 8, true, "bigint NULL")]
        [InlineData(typeof(float), 4, true, "real NULL")]
        [InlineData(typeof(double), 8, true, "float NULL")]
        [InlineData(typeof(DateTime), 8, true, "datetime NULL")]
        [InlineData(typeof(Guid), 16, true, "uniqueidentifier NULL")]
        public void ScriptTableCreate_MapsColumnTypeWithCollationOnTextAndNullability(Type type, int size, bool allowNull, string expected)
        {
            System.Data.DataTable schema = SchemaTable();
            // Every row carries precision 18 and scale 4, but only the decimal case shows them in
            // the output.
            schema.Rows.Add("Value", type, size, (short)18, (short)4, allowNull);

            Assert.Equal(Create("[Value] " + expected), CodeGenerator.ScriptTableCreate(schema, "Orders", Collation));
        }

        [Fact]
        public void ScriptTableCreate_JoinsColumnsEscapesNamesAndOmitsMissingCollation()
        {
            System.Data.DataTable schema = SchemaTable();
            // The int column's precision and scale are not printed, and any ] in a table or column
            // name is doubled inside the brackets. A null collation leaves the string column
            // without a COLLATE clause.
            schema.Rows.Add("Id", typeof(int), 4, (short)10, (short)255, false);
            schema.Rows.Add("Name]x", typeof(string), 20, (short)255, (short)255, true);

            Assert.Equal(
                "CREATE TABLE [Order]]s] (" + Environment.NewLine + "[Id] int NOT NULL," + Environment.NewLine + "[Name]]x] nvarchar(20) NULL" + Environment.NewLine + ")",
                CodeGenerator.ScriptTableCreate(schema, "Order]s", null));
        }

        [Fact]
        public void ScriptTableCreate_RejectsTypeWithoutSqlServerType()
        {
            System.Data.DataTable schema = SchemaTable();
            // TimeSpan has no SQL Server mapping, so scripting fails and the message names the
            // column.
            schema.Rows.Add("Duration", typeof(TimeSpan), 8, (short)0, (short)0, true);

            var error = Assert.Throws<NotSupportedException>(() => CodeGenerator.ScriptTableCreate(schema, "Orders", Collation));
            Assert.Contains("Duration", error.Message);
        }

        /// <summary>
        /// A Constraint subclass with no script form, used to reach the rejecting branch.
        /// </summary>
        private class CheckConstraint : Constraint
        {
        }

        /// <summary>
        /// A primary key becomes ALTER TABLE ADD CONSTRAINT. Unique and nonclustered constraints
        /// become indexes, with INCLUDE for included columns and WHERE only when the filter is
        /// non-empty. A default becomes DEFAULT FOR on its single column.
        /// </summary>
        [Theory]
        [InlineData("PrimaryKey", "ALTER TABLE [Orders] ADD CONSTRAINT [PK_Orders] PRIMARY KEY ([Id], [Line])")]
        [InlineData("Unique", "CREATE UNIQUE NONCLUSTERED INDEX [UX_Orders] ON [Orders] ([Id], [Line]) INCLUDE ([Total]) WHERE ([Line] IS NOT NULL)")]
        [InlineData("NonClustred", "CREATE NONCLUSTERED INDEX [IX_Orders] ON [Orders] ([Id], [Line])")]
        [InlineData("Default", "ALTER TABLE [Orders] ADD CONSTRAINT [DF_Orders] DEFAULT ((0)) FOR [Id]")]
        public void ScriptConstraint_ScriptsEachConstraintType(string kind, string expected)
        {
            var table = new Table { Name = "Orders" };
            var id = new Column { Name = "Id" };
            var line = new Column { Name = "Line" };
            Constraint constraint;
            switch (kind)
            {
                case "PrimaryKey":
                    constraint = new PrimaryKeyConstraint { Name = "PK_Orders" };
                    break;
                case "Unique":
                    constraint = new UniqueConstraint { Name = "UX_Orders", FilterDefinition = "([Line] IS NOT NULL)" };
                    constraint.Includes.Add(new Column { Name = "Total" });
                    break;
                case "NonClustred":
                    // The filter is set to an empty string so the expected output shows that no
                    // WHERE clause is written for it.
                    constraint = new NonClustredConstraint { Name = "IX_Orders", FilterDefinition = string.Empty };
                    break;
                default:
                    constraint = new DefaultConstraint { Name = "DF_Orders", Value = "((0))" };
                    break;
            }
            constraint.Table = table;
            constraint.Columns.Add(id);
            // A default constraint covers one column, so only Id is added to it.
            if (kind != "Default")
            {
                constraint.Columns.Add(line);
            }

            Assert.Equal(expected, constraint.ScriptConstraint());
        }

        [Fact]
        public void ScriptConstraint_RejectsUnknownConstraintType()
        {
            var constraint = new CheckConstraint { Name = "CK_Orders", Table = new Table { Name = "Orders" } };

            Assert.Throws<NotSupportedException>(() => constraint.ScriptConstraint());
        }

        [Fact]
        public void LoadColumns_ReadsNamedColumnsWithDbTypeFromDbml()
        {
            // The dbml holds one table with five column elements in the LINQ to SQL dbml
            // namespace, covering the cases LoadColumns must skip or trim.
            var dbml = new XmlDocument();
            dbml.LoadXml(
                "<Database Name='FennoRel' xmlns='http://schemas.microsoft.com/linqtosql/dbml/2007'>" +
                "<Table Name='dbo.Orders' Member='Orders'><Type Name='Order'>" +
                "<Column Name='OrderId' Type='System.Int32' DbType='Int NOT NULL IDENTITY' IsPrimaryKey='true' />" +
                "<Column Name='dbo.Note' Type='System.String' DbType='NVarChar(50)' CanBeNull='true' />" +
                "<Column Name='Computed' Type='System.Int32' />" +
                "<Column Name='' DbType='Int' />" +
                "<Column Name='OrderId' DbType='BigInt' />" +
                "</Type></Table></Database>");
            var table = new Table { Name = "Orders" };

            // FirstChild is the Table element, and LoadColumns reads the columns beneath it.
            table.LoadColumns(dbml.DocumentElement.FirstChild);

            // Only two columns survive. The dbo. prefix is stripped from Note, a column without
            // DbType and one with an empty name are skipped, and the repeated OrderId is ignored
            // so the first DbType wins. DbType keeps only the type part, dropping NOT NULL
            // IDENTITY.
            Assert.Collection(table.Columns,
                c => Assert.Equal("OrderId:Int", c.Name + ":" + c.DbType),
                c => Assert.Equal("Note:NVarChar(50)", c.Name + ":" + c.DbType));
        }
    }
}
