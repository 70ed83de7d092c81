/*
 * Holds a table's columns, triggers and constraints, and gives two ways to fill Columns: from DBML
 * XML or from a live SQL Server query. The XML loader appends and skips duplicates. The SQL loader
 * clears the list first and adds every row it gets back.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using log4net;

namespace FennoRel.SQL.DatabaseScan
{
    public class Table : DatabaseObject
    {
        ILog log = LogManager.GetLogger(typeof(Table));

        public List<Column> Columns { get; set; }

        public List<Trigger> Triggers { get; set; }

        public List<Constraint> Constraints { get; set; }

        public Table()
        {
            Columns = new List<Column>();
            Triggers = new List<Trigger>();
            Constraints = new List<Constraint>();
        }

        /// <summary>
        /// Searches for Column elements at any depth under the node. A column is added only if
        /// GetNameFromDBML gives a non-empty name, it has a DbType attribute, and that name is not
        /// already in Columns, so calling this again adds no duplicates. DbType keeps only the
        /// first space-separated word, so "NVarChar(50) NOT NULL" becomes "NVarChar(50)".
        /// </summary>
        public virtual void LoadColumns(XmlNode xmlNode)
        {   
            log.InfoFormat("Loading columns for: {0}", Name);

            foreach (XmlNode column in (xmlNode as XmlElement).GetElementsByTagName("Column"))
            {
                var colName = DatabaseObject.GetNameFromDBML(column);
                if (!string.IsNullOrEmpty(colName))
                {
                    if (column.Attributes["DbType"] != null)
                    { // missing Dbtype and no method.. will cause problem
                        if (this.Columns.SingleOrDefault(x => x.Name == colName) == null)
                        {
                            this.Columns.Add(new Column()
                            {
                                Name = column.Attributes["Name"].Value,
                                DbType = column.Attributes["DbType"] != null ? column.Attributes["DbType"].Value.Split(' ').First() : null,
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces Columns with one entry per INFORMATION_SCHEMA row. Rows are matched on table
        /// name only, so same-named tables in other schemas also add their columns. DATA_TYPE is
        /// the bare type name, without a length.
        /// </summary>
        public virtual void LoadColumns(DatabaseHelper sqlConn)
        {
            log.InfoFormat("Loading columns for: {0}", Name);
            Columns.Clear();

            using (SqlCommand sqlCommand = sqlConn.CreateSQLCommand())
            {
                sqlCommand.CommandText = "SELECT COLUMN_NAME, DATA_TYPE FROM INFORMATION_SCHEMA.Columns where TABLE_NAME = @table";
                // The table name is passed as a parameter rather than spliced into the SQL text.
                sqlCommand.Parameters.AddWithValue("@table", Name);
                
                using (SqlDataReader reader = sqlCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Columns.Add(new Column()
                        {
                            Name = reader.GetString(0),
                            DbType = reader.GetString(1)
                        });
                    }
                }
            }
        }
    }
}
