using Akavache.Sqlite3;

namespace RenraZo.Mobile.TalveTro.Framework
{
    /// <summary>
    /// Referenced explicitly in the individual platorm apps to ensure that the linker doesn't trim out
    /// these assemblies when building the release version of the apps.
    /// </summary>
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            // Taking the type names forces a static reference to both SQLite cache types. The
            // concatenated string itself is never used.
            var x = typeof(SQLitePersistentBlobCache).FullName + typeof(SQLiteEncryptedBlobCache).FullName;
        }
    }
}
