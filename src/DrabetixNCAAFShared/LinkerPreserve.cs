/*
 * Declares a Preserve-marked static class whose static constructor references
 * SQLitePersistentBlobCache and throws with its type name.
 */
using System;
using Akavache.Sqlite3;
using SelreBex.MiscUtilsXamarin;

namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve ()
        {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }
}
