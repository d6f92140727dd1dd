/*
 * Returns how many minutes a driver's base time zone is ahead of the device's local time. An
 * Australian state or territory code selects an IANA zone ID, and TimeZoneInfo converts the
 * current local time into that zone. This takes daylight saving into account on both sides. The
 * class is registered with the Xamarin.Forms DependencyService as the ITimeServices
 * implementation.
 */
using System;
using WDM.Services;
using Android.App;
using Android.Content;
using Android.OS;
using WDM;
using AndroidX.Core.App;
using WDM.Droid;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

[assembly: Xamarin.Forms.Dependency(typeof(WDM.Droid.timeServices_Droid))]

namespace WDM.Droid
{
    public class timeServices_Droid : ITimeServices
    {
        public timeServices_Droid()
        {

        }

        public double getTimeDifference(string driversBaseTimeZone)
        {
            //
            // Get relevant timezone
            //
            string timezone = "";

            // Codes match exactly and are case-sensitive. ACT, any unknown code and null all fall
            // to Sydney.
            switch (driversBaseTimeZone)
            {

                case "VIC":
                    timezone = "Australia/Melbourne";
                    break;

                case "NSW":
                    timezone = "Australia/Sydney";
                    break;

                case "SA":
                    timezone = "Australia/Adelaide";
                    break;

                case "WA":
                    timezone = "Australia/Perth";
                    break;

                case "TAS":
                    timezone = "Australia/Hobart";
                    break;

                case "NT":
                    timezone = "Australia/Darwin";
                    break;

                case "ACT":
                    timezone = "Australia/Sydney";
                    break;

                case "QLD":
                    timezone = "Australia/Brisbane";
                    break;

                default:
                    timezone = "Australia/Sydney";
                    break;
            }

            double returnValue = 0;

            DateTime thisTime = DateTime.Now;

            //
            // #25 - do not use hardcoded Standard Time values
            //          changed to unix based timezones to include dst.
            try
            {

                // FindSystemTimeZoneById throws when the ID is not known to the device. The empty
                // catch then leaves the result at 0, the same value as when both zones agree.
                TimeZoneInfo tziBase = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                DateTime datetimeBase = TimeZoneInfo.ConvertTime(thisTime, TimeZoneInfo.Local, tziBase);

                // With the device on Perth standard time (UTC+8) and a Sydney base (UTC+10), the
                // converted time is two hours later, giving 120. With the zones swapped, it gives
                // -120.
                returnValue = (datetimeBase - thisTime).TotalMinutes;

            }
            catch (Exception)
            {
            }
            
            
            return returnValue;

        }//end of function
        

    }//end of class
}//end of namespace
