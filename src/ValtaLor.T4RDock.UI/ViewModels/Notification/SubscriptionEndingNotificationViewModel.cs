using System;
using Prism.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Mui;

namespace ValtaLor.T4RDock.UI.ViewModels.Notification
{
    public class SubscriptionEndingNotificationViewModel : NotificationViewModel
    {
        public SubscriptionEndingNotificationViewModel(IEventAggregator eventAggregator, DateTime validUntil, AppActivationStatus activationStatus, LicenseType licenseType, string productName)
        {
            // Maintenance status wins over a test licence. Anything else is called a subscription.
            var what = activationStatus == AppActivationStatus.Maintanance ? MuiHelper.TranslateText("notificationMaintenance", "maintenance")
                : licenseType == LicenseType.Test ? MuiHelper.TranslateText("notificationTestLicense", "test licence")
                : MuiHelper.TranslateText("notificationSubscription", "subscription");
            Text = DescribeEnd(what, productName, validUntil);
        }
    }
}
