using System.IO;
using ECOPES.Model.Utility;
using LiteDB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECOPES.Tests
{
    /// <summary>
    /// The database file at the path Session builds, created fresh for a test. Session appends
    /// "database/main.db" to the base directory as it is, which under Mono has no trailing separator.
    /// </summary>
    internal static class TestDatabase
    {
        internal static string FilePath => AppContext.BaseDirectory + "database/main.db";

        internal static string Folder => Path.GetDirectoryName(FilePath);

        internal static LiteDatabase Open() => new($"Filename={FilePath};Password={SensitiveHelper.GetPassword()}");

        /// <summary>
        /// Puts a copy of the database file the program ships at Session's path.
        /// </summary>
        internal static void CopyShipped()
        {
            var shipped = Path.Combine(AppContext.BaseDirectory, "database", "main.db");
            Directory.CreateDirectory(Folder);
            File.Delete(Path.Combine(Folder, "main-log.db"));
            if (Path.GetFullPath(shipped) != Path.GetFullPath(FilePath)) File.Copy(shipped, FilePath, true);
        }

        internal static void CreateEmpty(int userVersion = 1)
        {
            Directory.CreateDirectory(Folder);
            File.Delete(FilePath);
            File.Delete(Path.Combine(Folder, "main-log.db"));
            using var database = Open();
            database.UserVersion = userVersion;
        }
    }
}
