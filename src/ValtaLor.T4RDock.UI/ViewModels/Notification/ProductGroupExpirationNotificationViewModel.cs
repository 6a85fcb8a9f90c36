using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Mui;

namespace ValtaLor.T4RDock.UI.ViewModels.Notification
{
    /// <summary>
    /// Tells about the licence of the group's product that ends first
    /// </summary>
    public class ProductGroupExpirationNotificationViewModel : NotificationViewModel
    {
        public ProductGroupExpirationNotificationViewModel(IEventAggregator eventAggregator, string productGroupName, List<ProductModel> products)
        {
            // Free products and products without an end date (MinValue) are left out. With none
            // left, Text stays null.
            var first = products.Where(p => !p.IsFree() && p.ValidUntil > DateTime.MinValue).OrderBy(p => p.ValidUntil).FirstOrDefault();
            if (first != null)
                Text = DescribeEnd(MuiHelper.TranslateText("notificationLicense", "licence"), productGroupName + " - " + first.Name, first.ValidUntil);
        }
    }
}
