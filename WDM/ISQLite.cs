/*
 * Declares the platform's database and file jobs: opening SQLite connections, reporting the
 * database's size and place, handling the checks folder and its archive, and moving databases to
 * and from a server.
 */
namespace WDM
{
    public interface ISQLite
    {
        long getDBSize();
        string getDBLocation();
        bool SendDatabase(string message, string email, string guid, string URL);
        void clearChecksDirectory();
        void writeToChecksFile(string filename, string contents);
        string zipChecksDirectory(string guid, out string checksZip);
        void deleteChecksZip(string zip);
        bool downloadNewDatabase(string guid, bool exitOnLoad, string URL);
        void exitApp();
        SQLite.SQLiteConnection GetConnection();
        SQLite.SQLiteConnection GetNewConnection();
    }
}
