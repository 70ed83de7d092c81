/*
 * Builds the LINQ to SQL context from a caller-supplied connection string, with a longer command
 * timeout.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace CalendarSync
{
    public class FennoRelDataContext : DataClassesDataContext
    {
        public FennoRelDataContext(string connectionstring) {
            Connection.ConnectionString = connectionstring;
            // CommandTimeout is in seconds, so each query may run up to five minutes.
            CommandTimeout = 300;
        }
    }
}
