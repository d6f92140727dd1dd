/*
 * Builds the app's shared state when constructed: it initializes the notification manager, then
 * opens the database and loads the first stored device registration, or stores a new one with a
 * fresh GUID, before closing the connection.
 */
using System;
using System.Linq;
using WDM.Services;
using Xamarin.Forms;

namespace WDM
{
    public class App : Application
    {
        // The device's registration, read by every error report.
        public static Models.deviceRegistration deviceRegistration;

        public App()
        {
            DependencyService.Get<INotificationManager>().Initialize();

            SQLite.SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection();
            deviceRegistration = database.Table<Models.deviceRegistration>().FirstOrDefault();
            // An empty table means no GUID was stored yet; the one made here is inserted so later
            // launches read it back.
            if (deviceRegistration == null)
            {
                deviceRegistration = new Models.deviceRegistration() { guid = Guid.NewGuid().ToString() };
                database.Insert(deviceRegistration);
            }
            database.Close();
        }
    }
}
