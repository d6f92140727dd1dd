/*
 * Hosts the app on Android. On creation it starts Xamarin.Forms, loads App, then passes any
 * notification extras in its launch intent to the notification manager. Because it is single-top,
 * a later intent to a running instance arrives through OnNewIntent instead and takes the same path
 * to ReceiveNotification.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using WDM.Droid.Services;
using WDM.Services;
using Xamarin.Forms;

namespace WDM.Droid
{
    [Activity(Label = "WDM", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());

            // Runs after LoadApplication, so App's constructor has already initialized the
            // notification manager that gets the extras.
            CreateNotificationFromIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            CreateNotificationFromIntent(intent);
        }

        //
        // A tap on the notification or its button hands its extras to the app.
        //
        private void CreateNotificationFromIntent(Intent intent)
        {
            // A launch without extras, such as an ordinary start, passes nothing on.
            if (intent?.Extras != null)
            {
                // The keys are AndroidNotificationManager's own, so they match whatever it puts on
                // the notification's intent.
                string title = intent.GetStringExtra(AndroidNotificationManager.TitleKey);
                string message = intent.GetStringExtra(AndroidNotificationManager.MessageKey);
                string action = intent.GetStringExtra(AndroidNotificationManager.action);
                DependencyService.Get<INotificationManager>().ReceiveNotification(title, message, action);
            }
        }
    }
}
