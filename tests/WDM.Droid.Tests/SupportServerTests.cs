/*
 * Runs the email and database services against a local support server and checks what reaches the
 * server folder, what stays in the app's files folder, and what is printed. Each test gets its own
 * server on a fresh port, its own server folder and a newly launched app. The app's guid is read
 * once the launch is done, and Dispose closes the server.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Xamarin.Forms;
using Xunit;

namespace WDM.Droid.Tests
{
    // The support server jobs, run from the start against the replacement server on a free port of 127.0.0.1.
    public class SupportServerTests : IDisposable
    {
        /// <summary>
        /// The app's files folder and the server's upload folder are separate, so the tests can
        /// tell whether a file left the device.
        /// </summary>
        private readonly string files = Phone.NewFolder();
        private readonly string serverFolder = Phone.NewFolder();
        private readonly HttpListener server;
        private readonly string url;
        private readonly string guid;

        public SupportServerTests()
        {
            // The server is started before the launch, so it is already listening when the tests
            // run.
            int port = FreePort();
            server = SupportServer.Server.Start(port, serverFolder);
            url = "http://127.0.0.1:" + port + "/";
            Phone.Launch(files);
            guid = App.deviceRegistration.guid;
        }

        public void Dispose() => server.Close();

        /// <summary>
        /// Port 0 makes the OS pick a free port. The listener is stopped right away, so nothing
        /// answers on that number until something else binds it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Swaps a console writer for a StringWriter while run executes and puts the original back
        /// in finally, even if run throws.
        /// </summary>
        private static string Captured(Action run, Action<TextWriter> setWriter, TextWriter original)
        {
            StringWriter writer = new StringWriter();
            setWriter(writer);
            try
            {
                run();
            }
            finally
            {
                setWriter(original);
            }
            return writer.ToString();
        }

        [Fact]
        public void SendFileUploadsTheFileWithTheMessageWhole()
        {
            bool sent = false;
            // The spaces, ampersand and equals signs in the address and message check that these
            // values arrive whole and are not split as form fields.
            string printed = Captured(() => sent = DependencyService.Get<IEmailService>().sendFile("a b@example.org", "late & tired = 5", "note.txt", "hours worked", guid, url + "upload"), Console.SetOut, Console.Out);

            Assert.True(sent);
            Assert.Equal("hours worked", File.ReadAllText(Path.Combine(serverFolder, "note.txt")));
            // The file content is sent directly, without leaving a copy in the app folder.
            Assert.False(File.Exists(Path.Combine(files, "note.txt")));
            Assert.Contains("esn=" + guid + " message=late & tired = 5 emailAddress=a b@example.org S=", printed);
        }

        [Fact]
        public void SendDatabaseUploadsItGzipped()
        {
            ISQLite database = DependencyService.Get<ISQLite>();
            bool sent = false;
            string printed = Captured(() => sent = database.SendDatabase("slow & steady", "me@example.org", guid, url + "upload"), Console.SetOut, Console.Out);

            Assert.True(sent);
            Assert.Contains("message=slow & steady emailAddress=me@example.org", printed);

            // The upload name holds a timestamp and the guid and ends in .gz; unpacking it must
            // give exactly the live database bytes.
            string upload = Assert.Single(Directory.GetFiles(serverFolder, "WDMSQLite_*_" + guid + ".db3.gz"));
            MemoryStream unpacked = new MemoryStream();
            using (GZipStream gzip = new GZipStream(File.OpenRead(upload), CompressionMode.Decompress))
                gzip.CopyTo(unpacked);
            Assert.Equal(File.ReadAllBytes(database.getDBLocation()), unpacked.ToArray());
            // No temporary or compressed copy is left behind in the files folder.
            Assert.Equal(database.getDBLocation(), Assert.Single(Directory.GetFiles(files)));

            // With the database gone, the send must fail and return false.
            File.Delete(database.getDBLocation());
            Assert.False(database.SendDatabase("m", "e", guid, url + "upload"));
        }

        [Fact]
        public void DownloadNewDatabaseAcceptsOnlyADatabaseWithDrivers()
        {
            ISQLite database = DependencyService.Get<ISQLite>();
            string live = database.getDBLocation();
            byte[] before = File.ReadAllBytes(live);
            string replacement = Path.Combine(serverFolder, "WDMSQLite_" + guid + ".db3");
            // A 24-hour clock in the backup's name, so an afternoon backup doesn't take a morning one's name.
            string hour = string.Format("{0:yyyyMMddHH}", DateTime.Now);

            // A file that is not a database is rejected, the live copy is unchanged, and the
            // temporary download is removed.
            File.WriteAllText(replacement, "not a database");
            Assert.False(database.downloadNewDatabase(guid, false, url));
            Assert.Equal(before, File.ReadAllBytes(live));
            Assert.False(File.Exists(Path.Combine(files, "WDMSQLite_temp.db3")));

            File.Delete(replacement);
            // A minimal valid replacement: a SQLite file with a drivers table.
            SQLite.SQLiteConnection connection = new SQLite.SQLiteConnection(replacement);
            connection.Execute("CREATE TABLE drivers (ID integer primary key)");
            connection.Close();
            Assert.True(database.downloadNewDatabase(guid, false, url));
            Assert.Equal(File.ReadAllBytes(replacement), File.ReadAllBytes(live));
            // The old live database must survive as a backup named with the hour and the guid.
            string[] backups = Directory.GetFiles(files, "WDMSQLite_20*_" + guid + ".db3");
            Assert.NotEmpty(backups);
            Assert.All(backups, backup => Assert.Equal(before, File.ReadAllBytes(backup)));
            Assert.All(backups, backup => Assert.StartsWith("WDMSQLite_" + hour, Path.GetFileName(backup)));
        }

        [Fact]
        public void UnreachableServerIsReportedWithTheMethodCode()
        {
            // The port is free and nothing listens on it, so every call fails to connect.
            string down = "http://127.0.0.1:" + FreePort() + "/";
            ISQLite database = DependencyService.Get<ISQLite>();
            string reported = Captured(() =>
            {
                Assert.False(DependencyService.Get<IEmailService>().sendFile("e", "m", "note.txt", "c", guid, down + "upload"));
                Assert.False(database.SendDatabase("m", "e", guid, down + "upload"));
                Assert.False(database.downloadNewDatabase(guid, false, down));
            }, Console.SetError, Console.Error);

            // In call order, sendFile reports 001, SendDatabase 004 and downloadNewDatabase 005.
            // Each report carries the device ID and guid, and only 004 adds a message.
            foreach (string method in new[] { "001", "004", "005" })
                Assert.Contains("deviceID=" + App.deviceRegistration.ID + "; guid=" + guid + "; " + (method == "004" ? "message=Error: could not send database to support; " : "") + "method=" + method, reported);
        }
    }
}
