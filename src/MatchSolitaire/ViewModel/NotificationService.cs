/*
 * Local notifications are not scheduled here: the single method completes at once with false
 * whatever its arguments.
 */
using System;
using System.Threading.Tasks;

namespace MatchSolitaire.ViewModel
{
    public sealed class NotificationService
    {
        public static NotificationService Instance = new NotificationService();

        private NotificationService() { }

        //Added task for compatibility with windows store notification
        public Task<bool> TryScheduleLocalNotification(string notificationIdentifier, DateTime triggerTime,
            string title, string body)
        {
            return Task.FromResult(false);
        }
    }
}
