// Stand-in for AndroidX.Core's NotificationCompat: the builder keeps what is set, and Build() gives a Notification carrying it.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public const int PriorityMin = -2;
        public const int PriorityLow = -1;
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;
        public const string CategoryAlarm = "alarm";

        public class Action
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }

        public class Builder
        {
            private readonly Notification notification = new Notification();

            /// <summary>
            /// The context is ignored in this stub, while AndroidX's builder keeps it for building
            /// the notification.
            /// </summary>
            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public IList<Action> MActions { get; } = new List<Action>();

            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetLargeIcon(Bitmap icon) { notification.LargeIcon = icon; return this; }
            public Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }
            public Builder SetDefaults(int defaults) { notification.Defaults = defaults; return this; }
            public Builder SetPriority(int priority) { notification.Priority = priority; return this; }
            public Builder SetCategory(string category) { notification.Category = category; return this; }
            public Builder SetSound(Android.Net.Uri sound) { notification.Sound = sound; return this; }
            public Builder SetVibrate(long[] pattern) { notification.Vibrate = pattern; return this; }

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                MActions.Add(new Action(icon, title, intent));
                return this;
            }

            public Notification Build()
            {
                Notification built = notification.Copy();
                built.Actions = MActions.ToArray();
                return built;
            }
        }
    }
}
