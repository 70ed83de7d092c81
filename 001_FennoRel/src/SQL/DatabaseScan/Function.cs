/*
 * Models a scanned function as a type string plus its parameters, kept as Column entries in a list
 * that starts empty.
 */
using System;
using System.Collections.Generic;

namespace FennoRel.SQL.DatabaseScan
{
    public class Function : DatabaseObject
    {
        public string Type { get; set; }

        public List<Column> Paramters { get; set; }

        public Function()
        {
            Paramters = new List<Column>();
        }
    }
}
