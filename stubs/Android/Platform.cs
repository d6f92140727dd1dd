// Stand-in for the rest of Mono.Android that the app's code calls (Android.Content, Android.OS, Android.Net,
// Android.Graphics, Android.Media, Android.Runtime, Java.*). No Android can run here; each member does the plain thing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";
        // The device's one notification service: it outlives the app's launches.
        private static readonly NotificationManager notificationManager = new NotificationManager();

        public Res.Resources Resources { get; internal set; }
        public string PackageName { get; internal set; }
        // What the device was asked to open.
        public List<Intent> StartedActivities { get; } = new List<Intent>();

        public object GetSystemService(string name)
        {
            // Any other name gives null here, where Android returns the matching system service.
            return name == NotificationService ? notificationManager : null;
        }

        // Outside an Activity, Android starts one only in a new task.
        public void StartActivity(Intent intent)
        {
            if (!(this is Activity) && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new Util.AndroidRuntimeException("Calling StartActivity outside of an Activity needs ActivityFlags.NewTask");
            // Only records the intent here; Android starts the activity.
            StartedActivities.Add(intent);
        }
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraHtmlText = "android.intent.extra.HTML_TEXT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }
        public string Type { get; private set; }
        public System.Type Component { get; }
        public OS.Bundle Extras { get; internal set; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, object value)
        {
            (Extras ??= new OS.Bundle()).Put(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return Extras?.Get(name) as string;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Exception
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }
}

namespace Android.Content.Res
{
    // Finds a resource's name from its id through the app's Resource class, and its file under Resources/ beside the app.
    public class Resources
    {
        private readonly Assembly app;

        internal Resources(Assembly app)
        {
            this.app = app;
        }

        public Stream OpenRawResource(int id)
        {
            return File.OpenRead(Find("Raw", id));
        }

        internal string Find(string type, int id)
        {
            Type ids = app.GetType(app.GetCustomAttribute<Runtime.ResourceDesignerAttribute>().FullName + "+" + type);
            string name = ids.GetFields().Single(f => f.IsLiteral && (int)f.GetRawConstantValue() == id).Name;
            return Directory.GetFiles(Path.Combine(Path.GetDirectoryName(app.Location), "Resources", type.ToLowerInvariant()), name + ".*").Single();
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object Get(string key)
        {
            return values.GetValueOrDefault(key);
        }

        internal void Put(string key, object value)
        {
            values[key] = value;
        }
    }

    public static class Build
    {
        public static class VERSION
        {
            // The device's Android version: settable, as devices differ.
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        O = 26,
        Tiramisu = 33
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath);
        }

        public override string ToString()
        {
            return uriString;
        }
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(int Argb)
    {
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
    }

    public class Bitmap
    {
        internal Bitmap(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            // Keeps the file's raw bytes in this stub, where Android decodes them into a bitmap of
            // pixels.
            return new Bitmap(File.ReadAllBytes(res.Find("Drawable", id)));
        }
    }
}

namespace Android.Media
{
    public class AudioAttributes
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public class Builder
        {
            private readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType)
            {
                attributes.ContentType = contentType;
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                attributes.Usage = usage;
                return this;
            }

            public AudioAttributes Build()
            {
                // Returns the same object on every call here; Android's builder makes a new
                // AudioAttributes each time.
                return attributes;
            }
        }
    }

    public enum AudioContentType
    {
        Sonification = 4
    }

    public enum AudioUsageKind
    {
        Notification = 5
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing in this stub, unlike Xamarin.Android, where it refreshes the app's resource
        /// id values.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    public class String
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            AbsolutePath = System.IO.Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }

        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!System.IO.File.Exists(AbsolutePath))
                return false;
            UnixFileMode read = ownerOnly ? UnixFileMode.UserRead : UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            UnixFileMode mode = System.IO.File.GetUnixFileMode(AbsolutePath);
            System.IO.File.SetUnixFileMode(AbsolutePath, readable ? mode | read : mode & ~read);
            return true;
        }
    }
}
