/*
 * Contract whose single method returns a database path as a string.
 */
namespace Velnobex.Interfaces
{
    public interface IDBLite
    {
        string DatabasePath();
    }
}
