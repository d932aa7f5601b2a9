// Stands in for Akavache.Sqlite3's caches: here they keep their entries in memory like InMemoryBlobCache.
namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : InMemoryBlobCache
    {
    }

    public class SQLiteEncryptedBlobCache : SQLitePersistentBlobCache
    {
    }
}
