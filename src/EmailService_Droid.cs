/*
 * Sends data off the device in two ways. sendFile writes text to a file in the app's personal
 * folder, uploads that file to a caller-given URL with WebClient and then deletes it. sendEmail
 * and sendChecksEmail instead fill an Android ActionSend intent and open the system chooser, so
 * the user picks the mail app. Each method returns true only when every step in its try block
 * finished without an exception. On an exception it reports to App Center Crashes with the device
 * ID, the registration guid and a method code ("001", "002" or "003"), then returns false.
 */
using Android;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using WDM;
using Xamarin.Forms.Platform.Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Net;
using System.Net;
using WDM.Droid;

[assembly: Dependency(typeof(WDM.Droid.EmailService_Droid))]

namespace WDM.Droid
{
    public class EmailService_Droid : IEmailService
    {
        public EmailService_Droid()
        {

        }

        /// <summary>
        /// fileContent is written to disk first because WebClient.UploadFile takes a file path
        /// rather than a string. The local name is fileName as given, while the query string
        /// carries only its last path segment from Path.GetFileName.
        /// </summary>
        public bool sendFile(string email, string message, string fileName, string fileContent, string guid, string URL)
        {
            bool returnValue = false;

            try
            {

                //
                // Save file to internal storage.
                //
                string externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                string dbpath = System.IO.Path.Combine(externalPath, fileName);
                System.IO.File.WriteAllText(dbpath, fileContent);

                //
                // Set up upload URL
                //
                string time = ((DateTime.Now.Year * DateTime.Now.Month * DateTime.Now.Day) * 8).ToString();
                // The message and email are URL encoded, so '&', '=' or spaces stay in their
                // value. The S value is year*month*day*8, so it is the same for the whole day.
                string url = URL + "?S=" + time + "&esn=" + guid + "&message=" + System.Uri.EscapeDataString(message) + "&emailAddress=" + System.Uri.EscapeDataString(email) + "&fileLocation=" + Path.GetFileName(fileName);

                //
                // Upload File & Delete Local File
                //
                WebClient client = new System.Net.WebClient();
                // UploadFile blocks until the server answers. A network failure or an HTTP error
                // status throws, which skips the delete and the true result and lands in the
                // catch.
                client.UploadFile(url, dbpath);
                // The local file is removed only once the upload has succeeded.
                System.IO.File.Delete(dbpath);

                //
                // return value to the app
                //
                returnValue = true;

            }//end of try
            catch (Exception ex)
            {
                // Report the error
                Dictionary<string, string> properties = new System.Collections.Generic.Dictionary<string, string>() { { "deviceID", App.deviceRegistration.ID.ToString() }, { "guid", App.deviceRegistration.guid }, { "method", "001" } };

                // The same three properties are sent by every method here, and only the method
                // code tells the reports apart.
                Crashes.TrackError(ex, properties);
                returnValue = false;
            }


            return returnValue;

        }//end of function

        /// <summary>
        /// An attachment is added only when attachementText differs from the empty string. The text
        /// is saved under attachmentFileName in the personal folder and passed as a file URI. A
        /// true result means the chooser was started, not that any mail was sent.
        /// </summary>
        public bool sendEmail(string emailTo, string subject, string body, string attachmentFileName, string attachementText, string guid)
        {
            bool returnValue = false;

            try
            { 
                //
                // Set up email properties
                //
                var mail = new Intent(Android.Content.Intent.ActionSend);
                string externalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (attachementText != "")
                {
                    //
                    // If there is an attachment then also save file to local storage and attach it.
                    //
                    string dbpath = System.IO.Path.Combine(externalPath, attachmentFileName);
                    System.IO.File.WriteAllText(dbpath, attachementText);
                    Java.IO.File fileLocation = new Java.IO.File(dbpath);
                    // SetReadable(true, false) turns off owner-only reading, so the mail app
                    // running as another user can open the file through the file URI.
                    fileLocation.SetReadable(true, false);
                    mail.PutExtra(Android.Content.Intent.ExtraStream, Android.Net.Uri.FromFile(fileLocation));

                }


                // ExtraEmail takes an array of addresses, so the single recipient is wrapped in a
                // one-element array.
                mail.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { emailTo });
                mail.PutExtra(Android.Content.Intent.ExtraSubject, subject);
                mail.PutExtra(Android.Content.Intent.ExtraHtmlText, body);
                // The plain-text copy is the HTML body with only exact "<br>" substrings removed.
                // Other tags and differently spelled breaks stay in the text.
                mail.PutExtra(Android.Content.Intent.ExtraText, body.Replace("<br>", ""));
                // The message/rfc822 type marks the intent as an email message, so the chooser
                // offers apps that handle that type. The activity is started from the application
                // context rather than an Activity, which is why the NewTask flag is added.
                mail.SetType("message/rfc822");

                //
                // send 
                //

                Android.App.Application.Context.StartActivity(Intent.CreateChooser(mail, "Send mail...").AddFlags(ActivityFlags.NewTask));

                returnValue = true;

            }//end of try
            catch (Exception ex)
            {
                // Report the error
                Dictionary<string, string> properties = new System.Collections.Generic.Dictionary<string, string>() { { "deviceID", App.deviceRegistration.ID.ToString() }, { "guid", App.deviceRegistration.guid }, { "method", "002" } };

                Crashes.TrackError(ex, properties);
                returnValue = false;
            }


            return returnValue;

        }//end of function

        /// <summary>
        /// Same flow as sendEmail, except that the attachment is a file already on disk at
        /// attachmentPath and is always attached. attachmentFileName is not read.
        /// </summary>
        public bool sendChecksEmail (string emailTo, string subject, string body, string attachmentFileName, string attachmentPath)
        {

            bool returnValue = false;


            try
            {
                //
                // Set up email properties
                //
                var mail = new Intent(Android.Content.Intent.ActionSend);
                Java.IO.File fileLocation = new Java.IO.File(attachmentPath);
                var uri = Android.Net.Uri.FromFile(fileLocation);
                // Makes the existing file readable by all users so the chosen mail app can read it
                // through the file URI.
                fileLocation.SetReadable(true, false);

                mail.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { emailTo });
                mail.PutExtra(Android.Content.Intent.ExtraSubject, subject);
                mail.PutExtra(Android.Content.Intent.ExtraHtmlText, body);
                mail.PutExtra(Android.Content.Intent.ExtraText, body.Replace("<br>", ""));

                mail.PutExtra(Android.Content.Intent.ExtraStream, uri);

                mail.SetType("message/rfc822");
                //
                // send 
                //

                Android.App.Application.Context.StartActivity(Intent.CreateChooser(mail, "Send mail...").AddFlags(ActivityFlags.NewTask));

                // Reaching this line only means the chooser was launched.
                returnValue = true;

            }//end of try
            catch (Exception ex)
            {
                // Report the error
                Dictionary<string, string> properties = new System.Collections.Generic.Dictionary<string, string>() { { "deviceID", App.deviceRegistration.ID.ToString() }, { "guid", App.deviceRegistration.guid }, { "method", "003" } };

                Crashes.TrackError(ex, properties);
                returnValue = false;
            }


            return returnValue;
        }
    }
}
