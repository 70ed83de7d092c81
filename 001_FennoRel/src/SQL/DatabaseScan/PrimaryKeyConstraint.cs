/*
 * Marks a constraint as a primary key and adds nothing beyond Constraint.
 */
namespace FennoRel.SQL.DatabaseScan
{
    public class PrimaryKeyConstraint : Constraint
    {
    }
}
