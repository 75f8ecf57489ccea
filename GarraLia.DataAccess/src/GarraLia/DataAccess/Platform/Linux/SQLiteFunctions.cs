
/*
 * An empty class: its only member is a constructor that does nothing.
 */
namespace GarraLia.DataAccess.Platform.Linux
{
    class SQLiteFunctions
    {
        public SQLiteFunctions()
        {
        }
    }
}
