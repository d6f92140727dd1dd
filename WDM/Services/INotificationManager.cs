/*
 * Declares how the app schedules, updates and receives notifications, with an event for received
 * ones. Scheduling returns an int that UpdateNotification takes back as the notification's id.
 * NotificationEventArgs carries a title, message and action.
 */
using System;

namespace WDM.Services
{
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;
        void Initialize();
        int ScheduleNotification(string title, string message, Models.activity currentActivity, double minutesToRestRequired);
        int UpdateNotification(int notificationID, string title, string message, Models.activity currentActivity, double minutesToRestRequired);
        void ReceiveNotification(string title, string message, string action);
    }

    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string action { get; set; }
    }
}
