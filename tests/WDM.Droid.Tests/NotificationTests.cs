/*
 * Checks the Android notification service through the fake device NotificationManager. The checks
 * cover the channels Initialize creates, the single notification that ScheduleNotification posts
 * and then reposts, how the minutes left choose the channel, priority, category, sound and
 * vibration, and taps coming back as NotificationReceived events. Each test reads the results
 * through device.Channels and through device.Posted, which is keyed by the id the call returns.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using WDM.Droid.Services;
using WDM.Models;
using WDM.Services;
using Xunit;

namespace WDM.Droid.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Channel ids as the device stores them; a posted notification's ChannelId is compared
        /// against these.
        /// </summary>
        private const string Silent = "WorkDiaryMateNotifications_silent";
        private const string Alert = "WorkDiaryMateNotifications_alert";
        private const string StopWork = "WorkDiaryMateNotifications_stopwork";

        /// <summary>
        /// Field initializers run in textual order, so the app is launched before the next line
        /// asks DependencyService for the notification manager the launch registers.
        /// </summary>
        private readonly Activity mainActivity = Phone.Launch();
        private readonly INotificationManager notifications = Xamarin.Forms.DependencyService.Get<INotificationManager>();
        private readonly NotificationManager device = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        [Fact]
        public void InitializeCreatesTheChannels()
        {
            notifications.Initialize();

            // The silent channel must make no sound, must not vibrate and must not break through
            // Do Not Disturb.
            Assert.Null(device.Channels[Silent].Sound);
            Assert.False(device.Channels[Silent].Vibration || device.Channels[Silent].BypassDnd);
            // Both alarm channels share vibration, red lights and the Do Not Disturb bypass; they
            // differ only in their raw sound resource and their importance.
            foreach ((string id, string sound) in new[] { (Alert, "stopin15"), (StopWork, "stopnow") })
            {
                NotificationChannel channel = device.Channels[id];
                Assert.Equal("android.resource://com.wdm.droid/raw/" + sound, channel.Sound.ToString());
                Assert.True(channel.Vibration && channel.Lights && channel.BypassDnd);
                Assert.Equal(Android.Graphics.Color.Red, channel.LightColor);
            }
            Assert.Equal(NotificationImportance.High, device.Channels[Alert].Importance);
            Assert.Equal(NotificationImportance.Max, device.Channels[StopWork].Importance);
        }

        [Fact]
        public void ScheduleNotificationPostsThenUpdatesOneNotification()
        {
            // On a fresh launch the first notification gets id 0.
            int id = notifications.ScheduleNotification("Working", "5h to rest", activity.gotowork, 300);

            Assert.Equal(0, id);
            Notification posted = device.Posted[id];
            Assert.Equal((Silent, "Working", "5h to rest", NotificationCompat.PriorityLow), (posted.ChannelId, posted.Title, posted.Text, posted.Priority));
            Assert.Equal(Resource.Drawable.wdm_logo, posted.Icon);
            Assert.NotNull(posted.LargeIcon);
            Assert.NotNull(posted.ContentIntent);
            Assert.Equal("Start Rest", Assert.Single(posted.Actions).Title);

            // A second call must return the same id and replace the text, so the app shows one
            // notification rather than stacking them.
            Assert.Equal(id, notifications.ScheduleNotification("Working", "4h to rest", activity.gotowork, 240));
            Assert.Equal("4h to rest", device.Posted[id].Text);
        }

        [Fact]
        public void UpdatesEscalateWhileWorkingAndQuietenWhileResting()
        {
            AndroidNotificationManager manager = new AndroidNotificationManager();
            int id = manager.ScheduleNotification("Working", "30 min", activity.gotowork, 30);
            // Each row gives the minutes left and what the repost must carry. 30 minutes stays
            // silent at minimum priority, 10 minutes escalates to the alert channel with stopin15,
            // and 0 minutes uses the stop-work channel at maximum priority with stopnow.
            List<(double, string, int, string, string)> expected = new List<(double, string, int, string, string)>()
            {
                (30, Silent, NotificationCompat.PriorityMin, null, null),
                (10, Alert, NotificationCompat.PriorityHigh, NotificationCompat.CategoryAlarm, "stopin15"),
                (0, StopWork, NotificationCompat.PriorityMax, NotificationCompat.CategoryAlarm, "stopnow"),
            };
            foreach ((double minutes, string channel, int priority, string category, string sound) in expected)
            {
                Assert.Equal(id, manager.ScheduleNotification("Working", minutes + " min", activity.gotowork, minutes));
                Notification posted = device.Posted[id];
                Assert.Equal((channel, priority, category, minutes + " min"), (posted.ChannelId, posted.Priority, posted.Category, posted.Text));
                Assert.Equal(sound == null ? null : "android.resource://com.wdm.droid/raw/" + sound, posted.Sound?.ToString());
                // A vibration pattern is expected exactly when a sound is expected.
                Assert.Equal(sound != null, posted.Vibrate != null);
            }

            // Resting reuses the same id and stays silent even with 0 minutes, and its action
            // becomes Start Work.
            manager.ScheduleNotification("Resting", "rest", activity.gotorest, 0);
            Notification resting = device.Posted[id];
            Assert.Equal((Silent, "Resting", "Start Work"), (resting.ChannelId, resting.Title, resting.Actions[0].Title));
            Assert.Null(resting.Sound);
            Assert.Null(resting.Vibrate);

            // Fresh managers show that exactly 10 minutes still alerts and that a negative
            // remainder counts as stop-work.
            foreach ((double minutes, string channel) in new[] { (10.0, Alert), (-2.0, StopWork) })
                Assert.Equal(channel, device.Posted[new AndroidNotificationManager().ScheduleNotification("Working", "", activity.gotowork, minutes)].ChannelId);
        }

        [Fact]
        public void BelowAndroidOCreatesNoChannels()
        {
            // A copy is taken so the check at the end can show that nothing was added or changed.
            Dictionary<string, NotificationChannel> before = new Dictionary<string, NotificationChannel>(device.Channels);
            // Lollipop comes before Android O, the release that introduced notification channels.
            Build.VERSION.SdkInt = BuildVersionCodes.Lollipop;
            try
            {
                AndroidNotificationManager manager = new AndroidNotificationManager();
                manager.Initialize();
                // The notification still names the silent channel even though no channel was
                // created.
                Assert.Equal(Silent, device.Posted[manager.ScheduleNotification("Working", "", activity.gotowork, 300)].ChannelId);
            }
            finally
            {
                // Restored in finally so a failed assertion cannot leave later tests running on
                // the old SDK level.
                Build.VERSION.SdkInt = BuildVersionCodes.Tiramisu;
            }
            Assert.Equal(before, device.Channels);
        }

        [Fact]
        public void TapsReachTheAppAsNotificationReceived()
        {
            List<NotificationEventArgs> received = new List<NotificationEventArgs>();
            // The cast is needed because the event uses the non-generic EventHandler.
            EventHandler collect = (sender, e) => received.Add((NotificationEventArgs)e);
            notifications.NotificationReceived += collect;
            try
            {
                Notification posted = device.Posted[new AndroidNotificationManager().ScheduleNotification("Resting", "10h rest", activity.gotorest, 0)];
                Assert.Equal("Start Work", posted.Actions[0].Title);

                // A body tap, then an action tap, then a body tap after the activity has finished;
                // the last one must still reach the app.
                posted.ContentIntent.Send();
                posted.Actions[0].ActionIntent.Send();
                mainActivity.Finish();
                posted.ContentIntent.Send();

                // Body taps arrive as generalSelect and the Start Work action arrives as
                // startwork, each carrying the posted title and text.
                Assert.Equal(new[] { "generalSelect", "startwork", "generalSelect" }, received.ConvertAll(e => e.action));
                Assert.All(received, e => Assert.Equal(("Resting", "10h rest"), (e.Title, e.Message)));
            }
            finally
            {
                // The service comes from DependencyService and outlives this test, so the handler
                // is removed here to keep it from collecting events in later tests.
                notifications.NotificationReceived -= collect;
            }
        }
    }
}
