/*
 * Represents a trigger linked to the table that owns it.
 */
namespace FennoRel.SQL.DatabaseScan
{
    public class Trigger : DatabaseObject
    {
        public Table ParentTable { get; set; }
    }
}
