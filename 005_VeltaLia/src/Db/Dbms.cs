/*
 * Supported database systems, with implicit values from zero.
 */
namespace VeltaLia.Db
{
    public enum Dbms
    {
        Access,
        MsSql,
        MySql,
        SqlServerCe
    }
}
