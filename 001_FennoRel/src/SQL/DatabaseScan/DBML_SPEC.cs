/*
 * Models scanned database objects, each with a name, id, dependency level and list of
 * dependencies; Column adds a SQL type and whether that type is textual.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FennoRel.SQL.DatabaseScan
{
    public class DatabaseObject
    {
        public string Name { get; set; }

        public int ObjectId { get; set; }

        public int DependencyLevel { get; set; }

        public List<DatabaseObject> Dependancys { get; set; }

        public DatabaseObject()
        {
            this.Dependancys = new List<DatabaseObject>();
        }

        public static string GetNameFromDBML(XmlNode xmlNode)
        {
            if (xmlNode.Attributes["Name"] == null || string.IsNullOrEmpty(xmlNode.Attributes["Name"].Value))
                return string.Empty;

            var splitedName = xmlNode.Attributes["Name"].Value.Split('.');
            // Keeps only the text after the last dot and also writes it back into the node's Name
            // attribute, so dbo.Orders becomes Orders in the XML as well.
            return xmlNode.Attributes["Name"].Value = splitedName[splitedName.Length - 1];
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public class Column : DatabaseObject
    {
        public string DbType { get; set; }
        
        public bool IsString
        {
            get{return DatabaseHelper.IsStringColumn(this.DbType);}
        }
    }


}
