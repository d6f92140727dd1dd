/*
 * Tests the app's local services through DependencyService, as the running app would get them.
 * xUnit builds a new LocalTests for each test, so every test gets the folder Phone.NewFolder
 * returns and a launch over it before it runs. The assertions then read the files in that folder,
 * the gzipped checks archive and the intents recorded on the launch context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Android.Content;
using Xamarin.Forms;
using Xunit;

namespace WDM.Droid.Tests
{
    // The local jobs, run from the start: the database, the checks folder, mail and the time difference.
    public class LocalTests
    {
        private readonly string files = Phone.NewFolder();

        public LocalTests()
        {
            Phone.Launch(files);
        }

        /// <summary>
        /// Closes the connection it is given, so a caller can pass a fresh GetConnection() inline
        /// and leave nothing open.
        /// </summary>
        private static int Drivers(SQLite.SQLiteConnection connection)
        {
            int count = connection.ExecuteScalar<int>("SELECT count(*) FROM drivers");
            connection.Close();
            return count;
        }

        [Fact]
        public void GetConnectionKeepsTheDatabaseUntilAFixedOneIsMade()
        {
            ISQLite database = DependencyService.Get<ISQLite>();
            SQLite.SQLiteConnection connection = database.GetConnection();
            // Works only if the launched database already has a drivers table; this row makes the
            // count 1.
            connection.Execute("INSERT INTO drivers DEFAULT VALUES");
            connection.Close();
            Assert.Equal(1, Drivers(database.GetConnection()));
            // getDBSize must equal the size on disk of WDMSQLite.db3 in the files folder.
            Assert.Equal(new FileInfo(Path.Combine(files, "WDMSQLite.db3")).Length, database.getDBSize());

            // GetNewConnection opens a separate WDMSQLite_fixed.db3; here it gets an empty drivers
            // table.
            SQLite.SQLiteConnection fixedConnection = database.GetNewConnection();
            fixedConnection.Execute("CREATE TABLE drivers (ID integer primary key)");
            fixedConnection.Close();
            Assert.True(File.Exists(Path.Combine(files, "WDMSQLite_fixed.db3")));

            // The next GetConnection takes the fixed file in place of the old one: the count drops
            // from 1 to 0 and the fixed file no longer exists under its own name.
            Assert.Equal(0, Drivers(database.GetConnection()));
            Assert.False(File.Exists(Path.Combine(files, "WDMSQLite_fixed.db3")));
        }

        [Fact]
        public void ChecksFolderIsPackedIntoRecordsAndCleared()
        {
            ISQLite database = DependencyService.Get<ISQLite>();
            database.writeToChecksFile("a.txt", "first");
            database.writeToChecksFile("b.txt", "second");
            // A subfolder shows that packing takes nested files while clearing leaves them.
            Directory.CreateDirectory(Path.Combine(files, "checks", "day"));
            File.WriteAllText(Path.Combine(files, "checks", "day", "c.txt"), "third");

            // Read just before zipping: the archive's name must start with checks_ and this
            // ten-digit year, month, day and hour stamp.
            string hour = string.Format("{0:yyyyMMddHH}", DateTime.Now);
            string zip = database.zipChecksDirectory("g", out string checksZip);
            Assert.Equal(zip, checksZip);
            Assert.StartsWith(Path.Combine(files, "checks_" + hour), zip);
            Dictionary<string, string> unpacked = new Dictionary<string, string>();
            // Each record is a name, as an Int32 char count then UTF-16 chars, followed by the
            // contents, as an Int32 byte count then UTF-8 bytes; for example a.txt gives 5, the 10
            // bytes of its name, 5, then the bytes of first.
            MemoryStream records = new MemoryStream();
            using (GZipStream gzip = new GZipStream(File.OpenRead(zip), CompressionMode.Decompress))
                gzip.CopyTo(records);
            records.Position = 0;
            BinaryReader reader = new BinaryReader(records, Encoding.Unicode);
            while (records.Position < records.Length)
            {
                string name = new string(reader.ReadChars(reader.ReadInt32()));
                unpacked[name] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            }
            // Names are relative to the checks folder, so c.txt keeps its day subfolder.
            Assert.Equal(new Dictionary<string, string>() { { "a.txt", "first" }, { "b.txt", "second" }, { Path.Combine("day", "c.txt"), "third" } }, unpacked);

            database.deleteChecksZip(zip);
            // clearChecksDirectory removes top-level files only: the day subfolder and its c.txt
            // remain.
            database.clearChecksDirectory();
            Assert.False(File.Exists(zip));
            Assert.Empty(Directory.GetFiles(Path.Combine(files, "checks")));
            Assert.True(File.Exists(Path.Combine(files, "checks", "day", "c.txt")));
        }

        /// <summary>
        /// Takes the last activity the launch context was asked to start, checks it is a NewTask
        /// chooser titled Send mail... wrapping a message/rfc822 send, and returns that inner mail
        /// intent.
        /// </summary>
        private static Intent LastMail()
        {
            Intent chooser = Android.App.Application.Context.StartedActivities[^1];
            Assert.Equal((Intent.ActionChooser, "Send mail...", ActivityFlags.NewTask), (chooser.Action, chooser.GetStringExtra(Intent.ExtraTitle), chooser.Flags));
            Intent mail = (Intent)chooser.Extras.Get(Intent.ExtraIntent);
            Assert.Equal((Intent.ActionSend, "message/rfc822"), (mail.Action, mail.Type));
            return mail;
        }

        [Fact]
        public void MailOpensTheChooserWithItsAttachment()
        {
            IEmailService email = DependencyService.Get<IEmailService>();
            Assert.True(email.sendEmail("boss@example.org", "Hours", "Day 1<br>Day 2", "hours.txt", "8h", "g"));
            Intent mail = LastMail();
            Assert.Equal(new[] { "boss@example.org" }, mail.Extras.Get(Intent.ExtraEmail));
            // The body goes in as HTML and, with its tags stripped, as plain text: Day 1<br>Day 2
            // gives Day 1Day 2.
            Assert.Equal(("Hours", "Day 1<br>Day 2", "Day 1Day 2"), (mail.GetStringExtra(Intent.ExtraSubject), mail.GetStringExtra(Intent.ExtraHtmlText), mail.GetStringExtra(Intent.ExtraText)));
            string attached = Path.Combine(files, "hours.txt");
            Assert.Equal("file://" + attached, mail.Extras.Get(Intent.ExtraStream).ToString());
            Assert.Equal("8h", File.ReadAllText(attached));

            // Empty attachment text means no attachment: no stream extra and no file written.
            Assert.True(email.sendEmail("boss@example.org", "Hours", "none", "empty.txt", "", "g"));
            Assert.Null(LastMail().Extras.Get(Intent.ExtraStream));
            Assert.False(File.Exists(Path.Combine(files, "empty.txt")));

            string checks = Path.Combine(files, "checks.gz");
            File.WriteAllText(checks, "packed");
            // Starting from owner-only read and write shows that sendChecksEmail makes the given
            // file readable by others before attaching it.
            File.SetUnixFileMode(checks, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            Assert.True(email.sendChecksEmail("boss@example.org", "Checks", "checks", "checks.gz", checks));
            Assert.Equal("file://" + checks, LastMail().Extras.Get(Intent.ExtraStream).ToString());
            Assert.True(File.GetUnixFileMode(checks).HasFlag(UnixFileMode.OtherRead));
        }

        [Fact]
        public void TimeDifferenceIsToTheBaseState()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Brisbane's zone has no daylight saving, so the device's offset stays fixed; the
            // cache clear makes .NET reread TZ, and the finally block restores both.
            Environment.SetEnvironmentVariable("TZ", "Australia/Brisbane");
            TimeZoneInfo.ClearCachedData();
            try
            {
                ITimeServices time = DependencyService.Get<ITimeServices>();
                double summer = TimeZoneInfo.FindSystemTimeZoneById("Australia/Sydney").IsDaylightSavingTime(DateTime.UtcNow) ? 60 : 0;
                // Expected minutes from Brisbane: WA -120 and NT -30; VIC and the unknown XX both
                // follow Sydney's daylight shift, 60 in summer and 0 otherwise; QLD 0.
                Assert.Equal(new[] { -120, -30, summer, summer, 0 }, new[] { time.getTimeDifference("WA"), time.getTimeDifference("NT"), time.getTimeDifference("VIC"), time.getTimeDifference("XX"), time.getTimeDifference("QLD") });
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
