using System;
using ValtaLor.T4RDock.Mui;

namespace ValtaLor.T4RDock.UI.ViewModels.Notification
{
    public abstract class NotificationViewModel : INotificationViewModel
    {
        public string Text { get; protected set; }

        /// <summary>
        /// Says how many days are left of what ends, or that it has ended
        /// </summary>
        protected static string DescribeEnd(string what, string productName, DateTime validUntil)
        {
            // Whole days by date, ignoring the time of day. Valid until today gives 0 days left.
            // Valid until yesterday gives -1, which reads as ended.
            var days = (validUntil.Date - DateTime.Today).Days;
            return days >= 0
                ? string.Format(MuiHelper.TranslateText("notificationEndsInDays", "The {0} of {1} ends in {2} days."), what, productName, days)
                : string.Format(MuiHelper.TranslateText("notificationHasEnded", "The {0} of {1} has ended."), what, productName);
        }
    }
}
