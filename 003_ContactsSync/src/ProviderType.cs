/*
 * Gives the two provider kinds fixed integer values, 1 and 2.
 */
namespace ContactsSync
{
    enum ProviderType
    {
        GmailProvider = 1,
        ExhangeProvider = 2
    }
}
