/*
 * Each test starts in a fresh temporary working folder with an upload folder and a database table
 * holding only store id 12. It then runs Uploader and checks the store folder and the shared log
 * file.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Text.RegularExpressions;
using IPosUpdater.Properties;
using Xunit;

namespace IPosUpdater.Tests
{
    // Runs on the example settings in a new working folder; ODBCINI names stubs/odbc.ini.
    public class UploaderTests
    {
        /// <summary>
        /// Store folder expected for store id 12, relative to the working folder.
        /// </summary>
        private const string Store = "server\\12";
        /// <summary>
        /// The log sits beside the test binaries rather than in the temp folder, so it is shared
        /// across tests and deleted in the constructor.
        /// </summary>
        private string log = Path.Combine(AppContext.BaseDirectory, "IPosUpdater.log");

        public UploaderTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own folder, and
            // the relative paths below resolve inside it.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Directory.CreateDirectory("upload/sub");
            File.WriteAllText("upload/new.txt", "new");
            File.Delete(log);
            // The table is reset to exactly one row so that ExecuteScalar sees 12.
            Execute("DELETE FROM dbo.DBExtendedProp");
            Execute("INSERT INTO dbo.DBExtendedProp (StoreId) VALUES (?)", 12);
        }

        [Fact]
        public void UploadMirrorsLocalFolderIntoStoreFolder()
        {
            DateTime old = DateTime.Now.AddMonths(-2);
            File.WriteAllText("upload/sub/sub.txt", "sub");
            File.WriteAllText("upload/changed.txt", "changed");
            File.WriteAllText("upload/old.txt", "old");
            Directory.CreateDirectory(Store);
            File.WriteAllText(Store + "/changed.txt", "stale");
            File.WriteAllText(Store + "/old.txt", "old");
            // The store copy is a day older, so the newer local file overwrites it.
            File.SetLastWriteTime(Store + "/changed.txt", DateTime.Now.AddDays(-1));
            // Both copies of old.txt are two months old; the test expects the local one to be
            // removed.
            File.SetLastWriteTime(Store + "/old.txt", old);
            File.SetLastWriteTime("upload/old.txt", old);

            new Uploader().Upload();

            Assert.Equal("new", File.ReadAllText(Store + "/new.txt"));
            Assert.Equal("sub", File.ReadAllText(Store + "/sub/sub.txt"));
            Assert.Equal("changed", File.ReadAllText(Store + "/changed.txt"));
            Assert.False(File.Exists("upload/old.txt"));
            Assert.Contains("successfully completed", File.ReadAllText(log));
        }

        [Theory]
        [InlineData("DELETE FROM dbo.DBExtendedProp")]
        [InlineData("UPDATE dbo.DBExtendedProp SET StoreId = NULL")]
        public void UploadIsSkippedWithoutStoreId(string sql)
        {
            // One case leaves no row (null scalar), the other a NULL StoreId (DBNull); both lead
            // to -1.
            Execute(sql);

            new Uploader().Upload();

            Assert.False(Directory.Exists(Store));
            Assert.Contains("has been skipped", File.ReadAllText(log));
        }

        [Fact]
        public void FailedCopyIsRetriedThenLogged()
        {
            // This changes the static Default instance in memory, so the value persists for the
            // rest of the process.
            Settings.Default["RetryCount"] = 2;
            Directory.CreateDirectory(Store);
            File.WriteAllText(Store + "/new.txt", "old");
            // The older store copy ensures that a copy of new.txt is attempted.
            File.SetLastWriteTime(Store + "/new.txt", DateTime.Now.AddDays(-1));

            // The exclusive lock makes reading new.txt fail with an IOException; the test expects
            // two logged failures, matching RetryCount, and an unchanged store copy.
            using (File.Open("upload/new.txt", FileMode.Open, FileAccess.Read, FileShare.None))
                new Uploader().Upload();

            string text = File.ReadAllText(log);
            Assert.Equal(2, Regex.Matches(text, "Failed copying file").Count);
            Assert.Contains("IOException", text);
            Assert.DoesNotContain("successfully completed", text);
            Assert.Equal("old", File.ReadAllText(Store + "/new.txt"));
        }

        private static void Execute(string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(Settings.Default.ConnectionString))
            using (OdbcCommand command = new OdbcCommand(sql, connection))
            {
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
