using System.IO;
using Android.App;
using Xunit;

// The app keeps its state in statics and in the files folder, as on a phone: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WDM.Droid.Tests
{
    // Starts the app as Android's launcher does, over a new files folder or the one given.
    internal static class Phone
    {
        public static string NewFolder() => Directory.CreateTempSubdirectory("wdm").FullName;

        public static Activity Launch(string folder = null) => Launcher.Launch(typeof(MainActivity).Assembly, folder ?? NewFolder());
    }
}
