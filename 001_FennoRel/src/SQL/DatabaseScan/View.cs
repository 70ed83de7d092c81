/*
 * Treats a view as a table, so it inherits columns and both column loaders.
 */
namespace FennoRel.SQL.DatabaseScan
{
    public class View : Table
    {
        public View() : base() { }
    }
}
