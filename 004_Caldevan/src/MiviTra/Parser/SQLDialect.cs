/*
 * Lists the SQL dialects; Ansi is 0 and therefore the default value.
 */
namespace MiviTra.Parser
{
    internal enum SQLDialect
    {
        Ansi = 0,
        Oracle = 1,
        Sybase = 2,
        SQLServer = 3,
        DB2 = 4,
    }
}
