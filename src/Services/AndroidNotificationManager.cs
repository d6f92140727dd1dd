/*
 * Shows one ongoing Android notification for the work diary and keeps it in step with the driver's
 * activity and the minutes left before rest is required. Four entries in avaliableChannels
 * ("silent", "rest", "alert", "stopWork") are created once, and on Android O and later three
 * distinct system channels are registered, because "rest" reuses the silent channel ID. The first
 * ScheduleNotification call builds and posts the notification with a Start Rest or Start Work
 * button. Every later call goes through UpdateNotification, which edits the same kept builder and
 * reposts it under the same ID with a new channel, priority, sound and button.
 */
using System;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using WDM;
using WDM.Services;
using WDM.Droid;
using System.Collections.Generic;
using AndroidX.Core.App;
using Android.Content;
using Android.Graphics;
using Android.Media;

[assembly: Dependency(typeof(WDM.Droid.Services.AndroidNotificationManager))]

namespace WDM.Droid.Services
{
    /// <summary>
    /// One entry of avaliableChannels. It holds the Android channel ID, name and description, plus
    /// the NotificationManager used to post on that channel.
    /// </summary>
    public class channels
    {
        public string channelId { get; set; }
        public string channelName { get; set; }
        public string channelDescription { get; set; }
        /// <summary>
        /// Only channelId, channelName, channelDescription and manager are set in this file.
        /// builder and notification keep their null defaults here.
        /// </summary>
        public AndroidX.Core.App.NotificationCompat.Builder builder { get; set; } = null;
        public Notification notification { get; set; } = null;
        public NotificationManager manager { get; set; } = null;
    }

    /// <summary>
    /// The class is registered with the Xamarin.Forms DependencyService as the INotificationManager
    /// implementation.
    /// </summary>
    public class AndroidNotificationManager : INotificationManager
    {

        // used for the silent and rest channels
        private const string channelId_silent = "WorkDiaryMateNotifications_silent";
        /// <summary>
        /// The "silent" and "rest" entries both use these three constants, so they map to the same
        /// Android channel.
        /// </summary>
        private const string channelName_silent = "Notifications";  
        private const string channelDescription_silent = "The main notification channel.";

        // used when 15 minutes or less remain before rest is required
        private const string channelId_alert = "WorkDiaryMateNotifications_alert";
        private const string channelName_alert = "Alert Notifications";
        private const string channelDescription_alert = "The main notification channel.";

        // used when no time remains before rest is required
        private const string channelId_stopWork = "WorkDiaryMateNotifications_stopwork";
        private const string channelName_stopWork = "Stop Work Notifications";
        private const string channelDescription_stopWork = "The main notification channel.";

        private const string channelId_rest = "WorkDiaryMateNotifications_rest";
        private const string channelName_rest = "Rest Notifications";
        private const string channelDescription_rest = "The rest notification channel.";


        /// <summary>
        /// The request code for the tap intent posted by ScheduleNotification. The Start Rest and
        /// Start Work buttons use request code 2 instead.
        /// </summary>
        private const int pendingIntentId = 0;

        /// <summary>
        /// Stays null until the first post and is then kept. ScheduleNotification checks it to
        /// decide between posting a new notification and updating, and UpdateNotification edits it
        /// in place.
        /// </summary>
        private AndroidX.Core.App.NotificationCompat.Builder builder;
        private Notification notification;

        //
        // #100 - different notifications channels now stored in a dictionary
        // to allow better customisation of notification types & sounds.
        //
        private Dictionary<string, channels> avaliableChannels = new Dictionary<string, channels>();

        //
        // #51 - track notification messageIDs
        //
        private int messageId = -1;

        /// <summary>
        /// Extra keys put on every intent. The action extra is one of "generalSelect" for a tap, or
        /// "startrest" and "startwork" for the buttons.
        /// </summary>
        public const string TitleKey = "title";
        public const string MessageKey = "message";
        public const string action = "action";
        /// <summary>
        /// Raised by ReceiveNotification with a null sender and a NotificationEventArgs.
        /// </summary>
        public event EventHandler NotificationReceived;


        /// <summary>
        /// Calling this more than once adds nothing, because each channel creator first checks
        /// whether its key is already present.
        /// </summary>
        public void Initialize()
        {
            //
            // #100 - seperated out to make it easier to do multiple notification types
            //
            initaliseChannels();

        }


        /// <summary>
        /// ScheduleNotification also calls this, so the channels exist even when Initialize was
        /// never called.
        /// </summary>
        private void initaliseChannels()
        {

            //
            // #100 - multiple notification types & channels now avaliable
            //
            if (!avaliableChannels.ContainsKey("silent"))
                CreateNotificationChannel_silent();

            if (!avaliableChannels.ContainsKey("rest"))
                CreateNotificationChannel_rest();

            if (!avaliableChannels.ContainsKey("alert"))
                CreateNotificationChannel_alert();

            if (!avaliableChannels.ContainsKey("stopWork"))
                CreateNotificationChannel_stopWork();

        }//end of function


        /// <summary>
        /// Returns "rest" for any activity other than gotowork. While working the later checks
        /// override the earlier ones. For example, 20 minutes gives "silent", 10 gives "alert", and
        /// 0 or -3 give "stopWork". 0.5 gives "alert", even though UpdateNotification already plays
        /// the stopnow sound below 1 minute.
        /// </summary>
        private string selectChannel(WDM.Models.activity currentActivity, double minutesToRestRequired)
        {
            string returnResult = "rest";


            //
            // Silent channel while the driver is working
            //
            if (currentActivity == WDM.Models.activity.gotowork)
            {
                returnResult = "silent";
            }


            //
            // #100 -  set the appropriate notifications for different activities in the driver diary
            // breaking out new channels to allow differnet sounds and characteristics of each.
            //

            //
            // alert when 15 minutes or less remain while working
            //
            if ((minutesToRestRequired <= 15) && (currentActivity == WDM.Models.activity.gotowork))
                returnResult = "alert";


            //
            // stop work when no time remains while working
            //
            if ((minutesToRestRequired <= 0) && (currentActivity == WDM.Models.activity.gotowork))
                returnResult = "stopWork";


            return returnResult;

        }



        /// <summary>
        /// Always returns the single notification ID. The first call posts the notification, and
        /// every call after that only updates it.
        /// </summary>
        public int ScheduleNotification(string title, string message, WDM.Models.activity currentActivity, double minutesToRestRequired)
        {
            initaliseChannels();

            string selectedChannel = selectChannel(currentActivity, minutesToRestRequired);

            if (builder == null)
            {//start of if the notification hasn't been sent yet.
                // messageId starts at -1, so the first post uses ID 0. builder is never set back
                // to null, so later calls keep using ID 0 and replace the same notification.
                messageId++;
                var intent = CreateIntent(messageId);

                intent.PutExtra(TitleKey, title);
                intent.PutExtra(MessageKey, message);
                intent.PutExtra(action, "generalSelect");


                // UpdateCurrent makes a later request for a matching intent keep the same
                // PendingIntent but take the new extras.
                var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId, intent, PendingIntentFlags.UpdateCurrent);


                // This uses the channel chosen at creation time. Later updates put the channel
                // selected for their level on the builder.
                builder = new AndroidX.Core.App.NotificationCompat.Builder(Android.App.Application.Context, avaliableChannels[selectedChannel].channelId)
                  .SetContentIntent(pendingIntent)
                  .SetContentTitle(title)
                  .SetContentText(message)
                  .SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.notification_icon_new))
                  .SetSmallIcon(Resource.Drawable.wdm_logo)
                  .SetDefaults((int)NotificationDefaults.All)
                  .SetPriority(NotificationCompat.PriorityLow);


                //
                // #100 - add Start Rest Button directly onto Ongoing Notifications.
                //

                if (currentActivity == WDM.Models.activity.gotowork)
                {
                    // Both buttons use the same "toggleActivity" action and request code 2, so a
                    // later GetActivity call with UpdateCurrent replaces the button's extras
                    // instead of adding a second PendingIntent.
                    var intentToggleWork = CreateIntent("toggleActivity");
                    intentToggleWork.PutExtra(TitleKey, title);
                    intentToggleWork.PutExtra(MessageKey, message);
                    intentToggleWork.PutExtra(action, "startrest");

                    var pendingIntentToggleWork = PendingIntent.GetActivity(Android.App.Application.Context, 2, intentToggleWork, PendingIntentFlags.UpdateCurrent);
                    // Icon 0 means the button shows no icon. Only gotowork and gotorest get a
                    // button, and UpdateNotification can only replace an existing one.
                    builder.AddAction(0, "Start Rest", pendingIntentToggleWork);
                }

                //
                // #100 - add Start Work Button directly onto Ongoing Notifications.
                //
                if (currentActivity == WDM.Models.activity.gotorest)
                {
                    var intentToggleRest = CreateIntent("toggleActivity");
                    intentToggleRest.PutExtra(TitleKey, title);
                    intentToggleRest.PutExtra(MessageKey, message);
                    intentToggleRest.PutExtra(action, "startwork");

                    var pendingIntentToggleRest = PendingIntent.GetActivity(Android.App.Application.Context, 2, intentToggleRest, PendingIntentFlags.UpdateCurrent);
                    builder.AddAction(0, "Start Work", pendingIntentToggleRest);
                }


                notification = builder.Build();
                // Posting through the selected entry's manager with messageId replaces any
                // notification already shown under the same ID.
                avaliableChannels[selectedChannel].manager.Notify(messageId, notification);

                return messageId;

            }//end of if


            //
            // if the notification has already been sent just update it's contents.
            //
            UpdateNotification(messageId, title, message, currentActivity, minutesToRestRequired);

            // The update keeps the ID from the first post, so callers always get the same number
            // back.
            return messageId;

        }//end of function

        /// <summary>
        /// Changes the kept builder in place, so any setting not reset here, such as the defaults,
        /// carries over from earlier calls. notificationID decides which notification is replaced.
        /// </summary>
        public int UpdateNotification(int notificationID, string title, string message, WDM.Models.activity currentActivity, double minutesToRestRequired)
        {
            //
            // #100 - multiple channels avaliable for different rest level notifications
            //
            string selectedChannel = selectChannel(currentActivity, minutesToRestRequired);


            //
            // #21, #51
            // Start Rest/Work Button on the notification
            string action_button_name = "";
            // Min is kept while working with more than 15 minutes left, while resting, and for any
            // other activity.
            int action_priority = NotificationCompat.PriorityMin;
            string action_category = "";


            // One intent is built for both buttons, and the branches below fill its extras
            // depending on the activity.
            Intent intent = CreateIntent("toggleActivity");

            PendingIntent pendingIntentToggleWork;
            if (currentActivity == WDM.Models.activity.gotowork)
            {
                intent.PutExtra(TitleKey, title);
                intent.PutExtra(MessageKey, message);
                intent.PutExtra(action, "startrest");
                action_button_name = "Start Rest";

                //
                // #51 - Sounds approperiate alerts at different times
                // for drivers, they can't always see the screen.
                // priority HIGH & Sound when 15 minutes or less remain until rest is required
                // 
                if (minutesToRestRequired <= 15)
                {
                    // From 15 minutes down to 1 the notification becomes a high-priority alarm
                    // with the stopin15 sound and the vibration pattern. The pattern alternates
                    // wait and vibrate times in milliseconds.
                    action_category = NotificationCompat.CategoryAlarm;
                    action_priority = NotificationCompat.PriorityHigh;
                    long[] pattern = { 100, 200, 300, 400, 500, 400, 300, 200, 400 };
                    builder.SetVibrate(pattern);
                    builder.SetSound(Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/raw/stopin15"));
                    builder.SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate));
                }

                //
                // #51 - Sounds approperiate alerts at different times
                // for drivers, they can't always see the screen
                // priority MAX & Sound when less than 1 minute until rest is required
                //
                if (minutesToRestRequired < 1)
                {
                    // Below 1 minute this overrides the 15-minute settings. At 0.5 minutes, for
                    // example, priority becomes Max and the sound becomes stopnow.
                    action_category = NotificationCompat.CategoryAlarm;
                    action_priority = NotificationCompat.PriorityMax;
                    long[] pattern = { 100, 200, 300, 400, 500, 400, 300, 200, 400 };
                    builder.SetVibrate(pattern);
                    builder.SetSound(Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/raw/stopnow"));
                    builder.SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate));

                }

                //
                // #51 - silence sound and vibration when more than 15 minutes remain
                //
                if (minutesToRestRequired > 15)
                {
                    // Above 15 minutes sound and vibration are cleared, so an earlier alarm stops
                    // sounding once the driver has time again.
                    builder.SetSound(null);
                    builder.SetVibrate(null);
                }//end of rest sound

            }//end of if activity == gotowork

            //
            // #100 - Start Work button on rest notifications as well.
            //
            if (currentActivity == WDM.Models.activity.gotorest)
            {
                // While resting only lights stay in the defaults. Sound and vibration are cleared,
                // and the priority stays Min.
                intent.PutExtra(TitleKey, title);
                intent.PutExtra(MessageKey, message);
                intent.PutExtra(action, "startwork");
                action_button_name = "Start Work";

                //
                // #51, #100
                // Silence audible alerts while resting.
                //
                builder.SetSound(null);
                builder.SetVibrate(null);
                builder.SetDefaults((int)NotificationDefaults.Lights);
            }//end of work start

            //
            // Updating the Notification
            //                
            pendingIntentToggleWork = PendingIntent.GetActivity(Android.App.Application.Context, 2, intent, PendingIntentFlags.UpdateCurrent);

            // Title and text are replaced on every update, so the notification always shows the
            // latest message.
            builder.SetContentTitle(title);
            builder.SetContentText(message);
            builder.SetPriority(action_priority);
            // The category is set only on Lollipop and later, and only when a work alarm level
            // chose one. Otherwise the earlier category stays on the builder.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop && action_category != "") {
                builder.SetCategory(action_category);
            }

            //
            // #51 - The action button.
            //
            if (builder.MActions.Count > 0)
            {
                // The first action is replaced only when one exists, which means the first post
                // happened during work or rest. The label and intent then follow the current
                // activity.
                builder.MActions[0] = new AndroidX.Core.App.NotificationCompat.Action(0, action_button_name, pendingIntentToggleWork);
            }

            // Switching the channel ID lets Android O and later play that channel's sound and
            // importance for this update.
            builder.SetChannelId(avaliableChannels[selectedChannel].channelId);
            notification = builder.Build();

            //
            // #101 - update notification manager
            //
            avaliableChannels[selectedChannel].manager.Notify(notificationID, notification);

            // Returns the ID that was passed in, unchanged.
            return notificationID;

        }//end of function



        /// <summary>
        /// The action "WorkDiaryMateIntent" plus the id makes intents with different ids distinct
        /// when PendingIntents are matched, because extras are not compared.
        /// </summary>
        private Intent CreateIntent(int id)
        {
            return new Intent(Android.App.Application.Context, typeof(MainActivity))
                         .SetAction("WorkDiaryMateIntent" + id);
        }

        /// <summary>
        /// String form of the same intent builder, used for "toggleActivity" so both buttons share
        /// one action.
        /// </summary>
        private Intent CreateIntent(string id)
        {
            return new Intent(Android.App.Application.Context, typeof(MainActivity))
                         .SetAction("WorkDiaryMateIntent" + id);
        }

        /// <summary>
        /// Subscribers get the title, message and action strings as given. Nothing happens when no
        /// handler is attached.
        /// </summary>
        public void ReceiveNotification(string title, string message, string action)
        {
            var args = new NotificationEventArgs()
            {
                Title = title,
                Message = message,
                action = action
            };
            NotificationReceived?.Invoke(null, args);
        }

        /// <summary>
        /// The dictionary entry is always added. The Android channel itself is only created on API
        /// level O and later, since older versions have no channels.
        /// </summary>
        private void CreateNotificationChannel_silent()
        {
            if (!avaliableChannels.ContainsKey("silent"))
            {
                avaliableChannels.Add("silent", new channels());
                avaliableChannels["silent"].channelId = channelId_silent;
                avaliableChannels["silent"].channelName = channelName_silent;
                avaliableChannels["silent"].channelDescription = channelDescription_silent;
                avaliableChannels["silent"].manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var channelNameJava = new Java.Lang.String(channelName_silent);
                    var channel = new NotificationChannel(channelId_silent, channelNameJava, NotificationImportance.Default)
                    {
                        Description = channelDescription_silent,
                        Importance = NotificationImportance.Default
                    };

                    // A null sound plus disabled lights and vibration keep this channel quiet,
                    // which matches the "silent" and "rest" choices in selectChannel.
                    channel.SetSound(null, null);
                    channel.EnableLights(false);
                    channel.EnableVibration(false);
                    channel.SetBypassDnd(false);
                    avaliableChannels["silent"].manager.CreateNotificationChannel(channel);
                } //end of if >= android O
            }//end of if !avaliablechannels
        }//end of function

        /// <summary>
        /// This entry reuses the silent channel ID, name and description. Creating a channel with
        /// an ID that already exists changes only the name and description, so on Android O and
        /// later rest notifications post on the quiet silent channel.
        /// </summary>
        private void CreateNotificationChannel_rest()
        {
            if (!avaliableChannels.ContainsKey("rest"))
            {
                avaliableChannels.Add("rest", new channels());
                avaliableChannels["rest"].channelId = channelId_silent;
                avaliableChannels["rest"].channelName = channelName_silent;
                avaliableChannels["rest"].channelDescription = channelDescription_silent;
                avaliableChannels["rest"].manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var channelNameJava = new Java.Lang.String(channelName_silent);
                    var channel = new NotificationChannel(channelId_silent, channelNameJava, NotificationImportance.Default)
                    {
                        Description = channelDescription_silent,
                        Importance = NotificationImportance.Default
                    };

                    channel.SetSound(null, null);
                    channel.EnableLights(false);
                    channel.EnableVibration(false);
                    channel.SetBypassDnd(false);
                    avaliableChannels["rest"].manager.CreateNotificationChannel(channel);
                } //end of if >= android O
            }//end of if !avaliablechannels
        }//end of function

        /// <summary>
        /// An alarm-level channel for the last 15 minutes of work. It plays stopin15, vibrates,
        /// shows a red light and is visible in full on the lock screen.
        /// </summary>
        private void CreateNotificationChannel_alert()
        {
            if (!avaliableChannels.ContainsKey("alert"))
            {

                avaliableChannels.Add("alert", new channels());
                avaliableChannels["alert"].channelId = channelId_alert;
                avaliableChannels["alert"].channelName = channelName_alert;
                avaliableChannels["alert"].channelDescription = channelDescription_alert;
                avaliableChannels["alert"].manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);


                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var channelNameJava = new Java.Lang.String(channelName_alert);
                    // The constructor passes Default, and the initializer then raises the
                    // importance to High before the channel is registered.
                    var channel = new NotificationChannel(channelId_alert, channelNameJava, NotificationImportance.Default)
                    {
                        Description = channelDescription_alert,
                        Importance = NotificationImportance.High
                    };

                    //
                    // #100 This is what beeps/chimes for sounds < 15 minutes
                    //
                    long[] pattern = { 100, 200, 300, 400, 500, 400, 300, 200, 400 };
                    // The notification usage and sonification content type attach the channel
                    // sound to the notification audio stream.
                    AudioAttributes att = new AudioAttributes.Builder()
                      .SetContentType(AudioContentType.Sonification)
                      .SetUsage(AudioUsageKind.Notification)
                      .Build();

                    var uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/raw/stopin15");
                    channel.EnableLights(true);
                    channel.LightColor = Android.Graphics.Color.Red;
                    channel.SetSound(uri, att);

                    channel.EnableVibration(true);
                    channel.SetVibrationPattern(pattern);

                    //
                    // #20 - DND blocking sound alerts
                    // this channel bypasses Do Not Disturb.
                    //
                    channel.SetBypassDnd(true);
                    // Public visibility shows the full content on a locked screen.
                    channel.LockscreenVisibility = NotificationVisibility.Public;


                    avaliableChannels["alert"].manager.CreateNotificationChannel(channel);
                } //end of if >= android O
            }//end of if !avaliablechannels
        }//end of function

        /// <summary>
        /// The channel used once no working time remains. It matches the alert channel except for
        /// Max importance and the stopnow sound.
        /// </summary>
        private void CreateNotificationChannel_stopWork()
        {
            if (!avaliableChannels.ContainsKey("stopWork"))
            {

                avaliableChannels.Add("stopWork", new channels());
                avaliableChannels["stopWork"].channelId = channelId_stopWork;
                avaliableChannels["stopWork"].channelName = channelName_stopWork;
                avaliableChannels["stopWork"].channelDescription = channelDescription_stopWork;
                avaliableChannels["stopWork"].manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);


                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var channelNameJava = new Java.Lang.String(channelName_stopWork);
                    // Importance is raised from the Default passed to the constructor to Max.
                    // Android keeps the first settings it saw for a channel ID, so changing these
                    // values later does not affect a device where the channel already exists.
                    var channel = new NotificationChannel(channelId_stopWork, channelNameJava, NotificationImportance.Default)
                    {
                        Description = channelDescription_stopWork,
                        Importance = NotificationImportance.Max
                    };

                    //
                    // #100 This is what beeps/chimes for sounds 0 and < 0 minutes.
                    //
                    long[] pattern = { 100, 200, 300, 400, 500, 400, 300, 200, 400 };
                    AudioAttributes att = new AudioAttributes.Builder()
                      .SetContentType(AudioContentType.Sonification)
                      .SetUsage(AudioUsageKind.Notification)
                      .Build();

                    var uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/raw/stopnow");
                    channel.EnableLights(true);
                    channel.LightColor = Android.Graphics.Color.Red;
                    channel.SetSound(uri, att);

                    channel.EnableVibration(true);
                    channel.SetVibrationPattern(pattern);

                    //
                    // #20 - DND blocking sound alerts
                    // this channel bypasses Do Not Disturb.
                    //
                    channel.SetBypassDnd(true);
                    channel.LockscreenVisibility = NotificationVisibility.Public;


                    avaliableChannels["stopWork"].manager.CreateNotificationChannel(channel);
                } //end of if >= android O
            }//end of if !avaliablechannels
        }//end of function


    }//end of class
}//end of namespace
