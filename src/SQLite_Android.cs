/*
 * Manages the app's SQLite database file, WDMSQLite.db3 in the personal folder, and a "checks"
 * folder next to it. GetConnection seeds the database from the bundled raw resource on first use
 * and swaps in a "_fixed" file whenever one exists. GetNewConnection creates that empty "_fixed"
 * file, so data written through its connection replaces the main database on the next
 * GetConnection call. SendDatabase gzips a timestamped copy and uploads it, and
 * downloadNewDatabase keeps a timestamped backup and replaces the database with a downloaded file
 * that passes a query check. The checks methods write, clear and pack the checks folder into one
 * gzip file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;
using WDM.Droid;
using Xamarin.Essentials;
using Android.Net;
using System.Net;
using Android.Content;
using Android.App;
using Android.OS;
using System.IO.Compression;

[assembly: Dependency(typeof(WDM.Droid.SQLite_Android))]

namespace WDM.Droid
{
    public class SQLite_Android : ISQLite
    {

        /// <summary>
        /// The database file name inside the personal folder. Every path here is built from it
        /// except in downloadNewDatabase, which spells the same name out.
        /// </summary>
        private string sqliteFilename = "WDMSQLite.db3";

        public SQLite_Android()
        {

        }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file is absent. This only returns
        /// a size after GetConnection has seeded the database at least once.
        /// </summary>
        public long getDBSize()
        {
            //
            // Database file in internal storage.
            //
            string externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string dbpath = System.IO.Path.Combine(externalPath, sqliteFilename);

            FileInfo file = new System.IO.FileInfo(dbpath);
            return file.Length;

        }

        /// <summary>
        /// Builds the path only and does not check that the file exists.
        /// </summary>
        public string getDBLocation()
        {
            string externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            return System.IO.Path.Combine(externalPath, sqliteFilename);
        }

        /// <summary>
        /// Returns false without contacting the server when no local database exists. Any exception
        /// in the copy, compress or upload steps is reported with code "004" and also yields false.
        /// </summary>
        public bool SendDatabase(string message, string email, string guid, string URL)
        {

            bool returnValue = false;

            //
            // get the internal file path
            //

            string externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string dbpath = System.IO.Path.Combine(externalPath, sqliteFilename);

            //
            // Make sure file exists before trying to send it
            //
            if (System.IO.File.Exists(dbpath))
            {

                // Both temporary names embed the current time as yyyyMMddHHmmss plus the guid.
                // DateTime.Now is read separately for each, so the two stamps can differ by a
                // second. File.Copy without overwrite throws if a copy with the same name already
                // exists. The gzip is made from the copy, not from the live database file.
                try
                {

                    //
                    // Create the file path for the gz file
                    //
                    string dbpath_gz = System.IO.Path.Combine(externalPath, "WDMSQLite_" + string.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + "_" + guid + ".db3.gz");

                    //
                    // Create file path for the normally named copy.
                    //
                    string dbpath_copy = System.IO.Path.Combine(externalPath, "WDMSQLite_" + string.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + "_" + guid + ".db3");

                    //
                    // Copy the SQLite database
                    //
                    System.IO.File.Copy(dbpath, dbpath_copy);

                    //
                    // Create GZ Compressed file
                    //
                    using (FileStream fs = new FileInfo(dbpath_copy).OpenRead())
                    using (FileStream file = System.IO.File.Create(dbpath_gz))
                    using (System.IO.Compression.GZipStream compressionStream = new System.IO.Compression.GZipStream(file, CompressionMode.Compress))
                        fs.CopyTo(compressionStream);

                    //
                    // Set up upload URL
                    //
                    string time = ((DateTime.Now.Year * DateTime.Now.Month * DateTime.Now.Day) * 8).ToString();
                    // fileLocation carries only the gz file name, not its folder. The server
                    // receives the same name the local file has.
                    string url = URL + "?S=" + time + "&esn=" + guid + "&message=" + System.Uri.EscapeDataString(message) + "&emailAddress=" + System.Uri.EscapeDataString(email) + "&fileLocation=" + Path.GetFileName(dbpath_gz);

                    //
                    // Upload File.
                    //
                    WebClient client = new System.Net.WebClient();
                    // The compressed file is sent as the upload body. The copy and the gz file are
                    // deleted only after this call returns.
                    client.UploadFile(url, dbpath_gz);

                    //
                    // Set up to return value to the app
                    //
                    returnValue = true;

                    //
                    // Delete copy of the database
                    //
                    System.IO.File.Delete(dbpath_copy);

                    //
                    // Delete gz file.
                    //
                    System.IO.File.Delete(dbpath_gz);

                }//end of try
                catch (Exception ex)
                {
                    // This report adds a fixed message property that the other methods do not
                    // send.
                    Dictionary<string, string> properties = new System.Collections.Generic.Dictionary<string, string>() { { "deviceID", App.deviceRegistration.ID.ToString() }, { "guid", App.deviceRegistration.guid }, { "message", "Error: could not send database to support" }, { "method", "004" } };

                    Crashes.TrackError(ex, properties);

                }
            }


            return returnValue;

        }//end of function

        //
        // #26
        // Clear contents of checks storage directory.
        //
        public void clearChecksDirectory()
        {
            // Deletes only the files directly inside checks. Subfolders and anything in them are
            // left, and nothing happens when the folder does not exist.
            var sqlFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string checkPath = System.IO.Path.Combine(sqlFolder, "checks");
            if (Directory.Exists(checkPath))
            {
                DirectoryInfo di = new DirectoryInfo(checkPath);
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
            }
        }

        //
        // #26
        // write a file to the checks storage directory, creating the directory if necessary.
        //
        public void writeToChecksFile(string filename, string contents)
        {
            // WriteAllText replaces any file of the same name, so writing the same filename twice
            // keeps only the last contents.
            var sqlFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            string checkPath = System.IO.Path.Combine(sqlFolder, "checks");
            if (Directory.Exists(checkPath) == false)
                Directory.CreateDirectory(checkPath);

            string filePath = System.IO.Path.Combine(checkPath, filename);
            System.IO.File.WriteAllText(filePath, contents);
        }


        //
        // #26
        // Compress entire checks directory and all contained files.
        //
        private static void CompressDirectory(string sInDir, string sOutFile)
        {
            // Packs every file under sInDir, subfolders included, into a single gzip stream using
            // the record layout written by CompressFile. The output is not a zip or tar archive,
            // so a reader must parse that layout itself.
            string[] sFiles = System.IO.Directory.GetFiles(sInDir, "*.*", System.IO.SearchOption.AllDirectories);
            // This is the number of characters to strip so relative paths start after the
            // separator. For "/x/checks", length 9, it gives 10, so "/x/checks/a.txt" becomes
            // "a.txt". For "/x/checks/" it stays 10.
            int iDirLen = sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar ? sInDir.Length : sInDir.Length + 1;
            using (FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (GZipStream str = new GZipStream(outFile, CompressionMode.Compress))
                foreach (string sFilePath in sFiles)
                {
                    // The relative path keeps subfolder names, so files with the same name in
                    // different subfolders stay distinct.
                    string sRelativePath = sFilePath.Substring(iDirLen);
                    CompressFile(sInDir, sRelativePath, str);
                }
        }
        private static void CompressFile(string sDir, string sRelativePath, GZipStream zipStream)

        {

            //Compress file name

            char[] chars = sRelativePath.ToCharArray();

            // Each record has four parts. It starts with the name length as a 4-byte int from
            // BitConverter, then each char as 2 bytes, then the content length as a 4-byte int,
            // then the content. For "a.txt" holding 3 bytes, that is 4 + 10 + 4 + 3 = 21 bytes
            // before compression.
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));
            foreach (char c in chars)
                zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

            //Compress file content

            byte[] bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(sDir, sRelativePath));

            // The file is read whole into memory, so the content length written here is its full
            // size.
            zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
            zipStream.Write(bytes, 0, bytes.Length);
        }

        //
        // #26
        // create Gz file
        //
        public string zipChecksDirectory(string guid, out string checksZip)
        {
            // Returns the same path it also sets through checksZip. Directory.GetFiles inside
            // CompressDirectory throws DirectoryNotFoundException when the checks folder does not
            // exist yet, for example before any writeToChecksFile call.
            var sqlFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string checkPath = System.IO.Path.Combine(sqlFolder, "checks");

            checksZip = System.IO.Path.Combine(sqlFolder, "checks_" + string.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + "_" + guid + ".gz");
            CompressDirectory(checkPath, checksZip);
            return checksZip;

        }

        //
        // #26
        // Delete gz file.
        //
        public void deleteChecksZip(string zip)
        {
            // Does nothing when the file is already gone.
            if (System.IO.File.Exists(zip))
                System.IO.File.Delete(zip);

        }

        //
        // Download a replacement database and use it if it is valid.
        //
        public bool downloadNewDatabase(string guid, bool exitOnLoad, string URL)
        {

            bool returnValue = false;

            //
            // get the internal file path
            //
            var externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string dbpath = System.IO.Path.Combine(externalPath, sqliteFilename);

            // The download is tried only when a local database exists. Otherwise the method
            // returns false.
            if (System.IO.File.Exists(dbpath))  //
            {//start of if files exist or not section

                try
                {
                    //
                    // Get file path
                    //
                    string sourcePath = URL + "WDMSQLite_" + guid + ".db3";
                    string dbpath_original = System.IO.Path.Combine(externalPath, "WDMSQLite.db3");
                    string dbpath_temp = System.IO.Path.Combine(externalPath, "WDMSQLite_temp.db3");
                    string dbpath_backup = System.IO.Path.Combine(externalPath, "WDMSQLite_" + string.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + "_" + guid + ".db3");

                    //
                    // Copy original file to a timestamped backup location.
                    //
                    System.IO.File.Copy(dbpath_original, dbpath_backup, true);

                    //
                    // Download new database
                    //
                    WebClient client = new System.Net.WebClient();

                    // DownloadFile overwrites any earlier temp file and throws on a network or
                    // HTTP error, which goes to the outer catch and returns false.
                    client.DownloadFile(sourcePath, dbpath_temp);


                    //
                    // Test the table "drivers" has records otherwise somethings gone wrong
                    //

                    bool tableValid = false;

                    try
                    {
                        //
                        // Open temp DB & test table drivers returns records.
                        //
                        using SQLite.SQLiteConnection sqlliteTest = new SQLite.SQLiteConnection(dbpath_temp);
                        // count(*) always returns one row, and test[0] > -1 holds for any count,
                        // including zero. Passing therefore means the file opens as SQLite and has
                        // a drivers table. Any exception leaves tableValid false.
                        List<int> test = sqlliteTest.Query<int>("SELECT count(*) FROM drivers");
                        sqlliteTest.Close();

                        if (test[0] > -1)
                            tableValid = true;
                    }
                    catch
                    {
                    }

                    if (tableValid)
                    {
                        //
                        // Copy downloaded file to original location, overwriting original file.
                        //
                        System.IO.File.Copy(dbpath_temp, dbpath_original, true);

                        //
                        // set return value
                        //
                        returnValue = true;

                        if (exitOnLoad)
                        {
                            // exitApp ends the process here, so when exitOnLoad is true the true
                            // result never reaches the caller.
                            exitApp();
                        }
                    }
                    else
                    {
                        returnValue = false;

                        //
                        // delete downloaded file.
                        //
                        System.IO.File.Delete(dbpath_temp);
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the inner validation block are reported with code "005" and
                    // return false.
                    Dictionary<string, string> properties = new System.Collections.Generic.Dictionary<string, string>() { { "deviceID", App.deviceRegistration.ID.ToString() }, { "guid", App.deviceRegistration.guid }, { "method", "005" } };

                    Crashes.TrackError(ex, properties);
                }

            }//end of if files exist or not section


            return returnValue;

        }//end of function


        //
        // Exit the app
        //
        public void exitApp()
        {
            // Environment.Exit(0) ends the whole process at once with exit code 0.
            System.Environment.Exit(0);
        }



        /// <summary>
        /// On first use the bundled database is copied out because SQLite needs a writable file.
        /// Then any pending "_fixed" file replaces the main database before the connection is
        /// opened.
        /// </summary>
        public SQLite.SQLiteConnection GetConnection()
        {

            //
            // get the internal file path
            //
            var externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string dbpath = System.IO.Path.Combine(externalPath, sqliteFilename);

            if (!File.Exists(dbpath))
            {
                // The raw resource is the database bundled with the app. It is copied only when no
                // file exists yet, so existing data is never overwritten here.
                var s = Android.App.Application.Context.Resources.OpenRawResource(Resource.Raw.WDMSQLite);
                var writeStream = new FileStream(dbpath, FileMode.OpenOrCreate, FileAccess.Write);
                // ReadWriteStream closes both streams, so the file is complete before SQLite opens
                // it.
                ReadWriteStream(s, writeStream);
            }//end of if


            //
            // SQLLite cache issue can cause issues - finding the fixed file and copying in instead.
            //
            string dbpath_fixed = System.IO.Path.GetDirectoryName(dbpath) + "/" + System.IO.Path.GetFileNameWithoutExtension(dbpath) + "_fixed.db3";

            // When a "_fixed" file from GetNewConnection exists, it overwrites WDMSQLite.db3 and
            // is deleted. A "_fixed" file is therefore used at most once.
            if (System.IO.File.Exists(dbpath_fixed))
            {
                System.IO.File.Copy(dbpath_fixed, dbpath, true);
                System.IO.File.Delete(dbpath_fixed);
            }

            return new SQLite.SQLiteConnection(dbpath);

        }//end of funcion


        /// <summary>
        /// File.Create truncates an existing "_fixed" file, so each call starts from an empty
        /// database. The main database is not touched until the next GetConnection call.
        /// </summary>
        public SQLite.SQLiteConnection GetNewConnection()
        {
            //
            // get the internal file path
            //
            var externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string dbpath = System.IO.Path.Combine(externalPath, sqliteFilename);

            //
            // SQLLite cache issue can cause issues
            // create a new _fixed file that we will use
            //
            string dbpath_fixed = System.IO.Path.GetDirectoryName(dbpath) + "/" + System.IO.Path.GetFileNameWithoutExtension(dbpath) + "_fixed.db3";

            // The stream is opened and closed straight away only to create or empty the file.
            // SQLite then builds the database in it.
            using (System.IO.Stream s = System.IO.File.Create(dbpath_fixed)) { };

            return new SQLite.SQLiteConnection(dbpath_fixed);
        }//end of funcion

        /// <summary>
        /// Copies in 256-byte chunks until Read returns 0, then closes both streams, so callers
        /// must not use either stream afterwards.
        /// </summary>
        private void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            // write the required bytes
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }

    }//end of class
}//end of namespace
