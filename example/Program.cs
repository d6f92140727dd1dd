// Does the host's part: launches MainActivity as Android's launcher would, over the files folder given (default: ./files).
using System;
using Android.App;
using WDM;
using WDM.Droid;
using Xamarin.Forms;

Launcher.Launch(typeof(MainActivity).Assembly, args.Length > 0 ? args[0] : "files");
ISQLite database = DependencyService.Get<ISQLite>();
Console.WriteLine("MainActivity started");
Console.WriteLine("device registration: ID " + App.deviceRegistration.ID + ", guid " + App.deviceRegistration.guid);
Console.WriteLine("database: " + database.getDBLocation() + ", " + database.getDBSize() + " bytes");
