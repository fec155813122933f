using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// These tests share static state (Common paths, SQLiteHelper.Instance), and xUnit runs tests
    /// in one collection one at a time.
    /// </summary>
    [Collection("database")]
    public class DatabaseTests
    {
        static List<string> Tables(SqliteConnection c)
        {
            var list = new List<string>();
            using (var cmd = new SqliteCommand("SELECT name FROM sqlite_master WHERE type='table' ORDER BY name", c))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) list.Add(r.GetString(0));
            return list;
        }

        [Fact]
        public void NewDatabaseHasBothTablesAtVersion4AndReadsBackAnApp()
        {
            var path = TestSupport.FreshDatabase();
            SteamAppDao.Instance.InsertSteamApp(new SteamAppBean { appId = 570, name = "Dota 2", isFree = true, finalPrice = 0, totalReviews = 10, totalPositive = 8 });

            var app = SteamAppDao.Instance.LoadSteamApp(570);
            Assert.Equal("Dota 2", app.name);
            Assert.True(app.isFree);
            Assert.Equal(8, app.totalPositive);
            Assert.Null(SteamAppDao.Instance.LoadSteamApp(571));
            Assert.Equal(1, SQLiteHelper.Instance.ReadCountInTable("SteamApps", SteamAppBean.GetAppidParameter(570)));
            Assert.Equal(0, SQLiteHelper.Instance.ReadCountInTable("SteamApps", SteamAppBean.GetAppidParameter(571)));
            Assert.Equal(4, DBVersionDao.Instance.GetVersion("Launcher.db").version);

            // Closed first so the file can be opened directly below.
            SQLiteHelper.Instance.CloseConnection();
            using (var c = new SqliteConnection("URI=file:" + path))
            {
                c.Open();
                // Sorted by name, so the list must be exactly these two tables.
                Assert.Equal(new[] { "SteamApps", "VersionTable" }, Tables(c));
            }
        }

        [Fact]
        public void ALockedOrUnreachableFileIsKeptAndOnlyACorruptOneIsRebuilt()
        {
            var path = TestSupport.FreshDatabase();
            SteamAppDao.Instance.InsertSteamApp(new SteamAppBean { appId = 570, name = "Dota 2" });
            // Resets the helper, then points it back at the file that already holds a row.
            TestSupport.FreshDatabase();
            Common.DATABASE_PATH = path;
            // With a one-second timeout, a locked file fails fast instead of blocking the test.
            Common.DATABASE_URI = "URI=file:" + path + ";Default Timeout=1";
            using (var c = new SqliteConnection("URI=file:" + path))
            {
                c.Open();
                // The exclusive lock is held while the helper starts. The file must survive, since
                // the row is read back once the lock is gone.
                using (var cmd = new SqliteCommand("BEGIN EXCLUSIVE", c)) cmd.ExecuteNonQuery();
                Assert.NotNull(SQLiteHelper.Instance);
            }
            Assert.Equal("Dota 2", SteamAppDao.Instance.LoadSteamApp(570).name);

            TestSupport.FreshDatabase();
            // Text that isn't SQLite gets the file rebuilt: the row is gone and the connection is
            // open.
            File.WriteAllText(path, "not a database, only some text that is long enough to be read as a header");
            Assert.Null(SteamAppDao.Instance.LoadSteamApp(570));
            Assert.True(SQLiteHelper.Instance.IsOpen);

            // A folder that can't hold the file: opening fails once, without deleting and retrying.
            TestSupport.FreshDatabase();
            // The database path now sits under a file, so it can't be created at all.
            Common.DATABASE_PATH = Path.Combine(path, "Launcher.db");
            Common.DATABASE_URI = "URI=file:" + Common.DATABASE_PATH;
            Assert.False(SQLiteHelper.Instance.IsOpen);
        }

        [Fact]
        public void Version3DatabaseGetsTheMissingColumn()
        {
            var path = TestSupport.FreshDatabase();
            using (var c = new SqliteConnection("URI=file:" + path))
            {
                c.Open();
                // A version 3 schema, built without the totalNegative column.
                foreach (var sql in new[]
                {
                    "CREATE TABLE VersionTable (dbName TEXT PRIMARY KEY, version INTEGER, updateTime INTEGER)",
                    "INSERT INTO VersionTable VALUES ('Launcher.db', 3, 1)",
                    "CREATE TABLE SteamApps (appId INTEGER PRIMARY KEY, name TEXT, isFree INTEGER, imageUrl TEXT, priceFormatted TEXT, initialPrice INTEGER, finalPrice INTEGER, currency TEXT, shortDescription TEXT, totalReviews INTEGER, totalPositive INTEGER)",
                })
                    using (var cmd = new SqliteCommand(sql, c)) cmd.ExecuteNonQuery();
            }

            // Getting the DAO starts the helper, which runs the migration.
            var dao = SteamAppDao.Instance;

            Assert.Contains("totalNegative", SQLiteHelper.Instance.GetTableColumns("SteamApps"));
            Assert.Equal(4, DBVersionDao.Instance.GetVersion("Launcher.db").version);
            // Rows from before the migration are not trusted until the next start.
            dao.InsertSteamApp(new SteamAppBean { appId = 1, name = "a", totalNegative = 2 });
            Assert.Null(dao.LoadSteamApp(1));
        }
    }
}
