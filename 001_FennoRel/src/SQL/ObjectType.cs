/*
 * Declares an enum of six short codes for SQL object types.
 */
namespace FennoRel.SQL
{
    public enum ObjectType { P, FN, TF, V, TR, IF };
}
