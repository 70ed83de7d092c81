/*
 * Represents a user-defined type carrying only the shared DatabaseObject data.
 */
namespace FennoRel.SQL.DatabaseScan
{
    public class UserDefinedType : DatabaseObject
    {
    }
}
