using System;
using Prism.Events;
using ValtaLor.T4RDock.Mui;

namespace ValtaLor.T4RDock.UI.ViewModels.Notification
{
    public class TrialNotificationViewModel : NotificationViewModel
    {
        public TrialNotificationViewModel(IEventAggregator eventAggregator, DateTime validUntil, string productName)
        {
            // Always uses the trial wording, whatever the licence type.
            Text = DescribeEnd(MuiHelper.TranslateText("notificationTrial", "trial"), productName, validUntil);
        }
    }
}
