/*
 * Launches the app twice over the same files folder and checks the database location, the
 * registered services, and that the device registration is created once and then kept.
 */
using System;
using System.IO;
using WDM.Models;
using WDM.Services;
using Xamarin.Forms;
using Xunit;

namespace WDM.Droid.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchSeedsTheDatabaseAndKeepsTheRegistration()
        {
            string folder = Phone.NewFolder();
            // The first launch seeds the database and creates a registration with a positive ID
            // and a valid guid.
            Assert.IsType<MainActivity>(Phone.Launch(folder));

            ISQLite database = DependencyService.Get<ISQLite>();
            Assert.Equal(Path.Combine(folder, "WDMSQLite.db3"), database.getDBLocation());
            Assert.NotNull(DependencyService.Get<IEmailService>());
            Assert.NotNull(DependencyService.Get<ITimeServices>());
            Assert.NotNull(DependencyService.Get<INotificationManager>());
            deviceRegistration first = App.deviceRegistration;
            Assert.True(first.ID > 0);
            Assert.True(Guid.TryParse(first.guid, out _));

            // The relaunch must reuse the stored registration instead of making a new one.
            Phone.Launch(folder);
            Assert.Equal(first.ID, App.deviceRegistration.ID);
            Assert.Equal(first.guid, App.deviceRegistration.guid);
            SQLite.SQLiteConnection connection = database.GetConnection();
            // Exactly one registration row exists, and the drivers table exists but starts empty.
            Assert.Equal(1, connection.Table<deviceRegistration>().Count());
            Assert.Equal(0, connection.ExecuteScalar<int>("SELECT count(*) FROM drivers"));
            connection.Close();
        }
    }
}
