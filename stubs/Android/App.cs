// Stand-in for Mono.Android's Android.App, as the app's code sees it, and for the host's part: Launcher.Launch
// starts the app as Android's launcher would. No Android can run here; each member does the plain thing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    public static class Launcher
    {
        // Points the app at its files folder, reads its package name from its manifest and starts its main launcher activity.
        public static Activity Launch(Assembly app, string filesFolder)
        {
            Directory.CreateDirectory(filesFolder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath(filesFolder));
            string manifest = Path.Combine(Path.GetDirectoryName(app.Location), "Properties", "AndroidManifest.xml");
            Application.Context = new Application() { PackageName = XDocument.Load(manifest).Root.Attribute("package").Value, Resources = new Resources(app) };
            Activity.running = null;
            Type main = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Activity.Deliver(new Intent(Application.Context, main).SetAction(Intent.ActionMain));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        internal static Activity running;

        public Intent Intent { get; set; }

        /// <summary>
        /// Empty in this stub, while Android's Activity.onCreate restores state and throws if an
        /// override does not call it.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// Here it only stops delivery to this activity; Android also destroys it, running its
        /// pause, stop and destroy callbacks.
        /// </summary>
        public void Finish()
        {
            if (running == this)
                running = null;
        }

        // A single-top activity that runs gets the intent through OnNewIntent; otherwise a new one is created.
        internal static Activity Deliver(Intent intent)
        {
            if (running?.GetType() == intent.Component && intent.Component.GetCustomAttribute<ActivityAttribute>().LaunchMode == LaunchMode.SingleTop)
            {
                running.OnNewIntent(intent);
                return running;
            }
            running = (Activity)Activator.CreateInstance(intent.Component);
            running.Intent = intent;
            // Always created with no saved state here, unlike Android, which passes a bundle when
            // it recreates an activity.
            running.OnCreate(null);
            return running;
        }
    }

    public class PendingIntent
    {
        private static readonly Dictionary<(int, string), PendingIntent> issued = new Dictionary<(int, string), PendingIntent>();
        private Intent intent;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Matches an issued pending intent by request code and action only; Android also
            // compares the intent's data, type, component and categories.
            if (!issued.TryGetValue((requestCode, intent.Action), out PendingIntent pending))
                issued[(requestCode, intent.Action)] = pending = new PendingIntent() { intent = intent };
            else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                pending.intent.Extras = intent.Extras;
            return pending;
        }

        public void Send()
        {
            Activity.Deliver(intent);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    public class Notification
    {
        public string ChannelId, Title, Text, Category;
        public int Priority, Defaults, Icon;
        public Graphics.Bitmap LargeIcon;
        public Net.Uri Sound;
        public long[] Vibrate;
        public PendingIntent ContentIntent;
        public AndroidX.Core.App.NotificationCompat.Action[] Actions;

        internal Notification Copy()
        {
            return (Notification)MemberwiseClone();
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    // Keeps the channels created and the latest notification posted under each id, as the status bar shows them.
    public class NotificationManager
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public Dictionary<int, Notification> Posted { get; } = new Dictionary<int, Notification>();

        /// <summary>
        /// Replaces a channel of the same id whole in this stub, whereas Android then updates only
        /// a few of its settings, such as name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            Posted[id] = notification;
        }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, Java.Lang.String name, NotificationImportance importance)
        {
            Id = id;
            Name = name.ToString();
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
        public Graphics.Color LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public Net.Uri Sound { get; private set; }
        public Media.AudioAttributes AudioAttributes { get; private set; }
        public bool Lights { get; private set; }
        public bool Vibration { get; private set; }
        public long[] VibrationPattern { get; private set; }
        public bool BypassDnd { get; private set; }

        public void SetSound(Net.Uri sound, Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }

        public void EnableLights(bool lights) => Lights = lights;
        public void EnableVibration(bool vibration) => Vibration = vibration;
        public void SetVibrationPattern(long[] vibrationPattern) => VibrationPattern = vibrationPattern;
        public void SetBypassDnd(bool bypassDnd) => BypassDnd = bypassDnd;
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationVisibility
    {
        Public = 1
    }
}
