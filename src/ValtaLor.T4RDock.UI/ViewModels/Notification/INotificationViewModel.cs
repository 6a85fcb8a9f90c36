namespace ValtaLor.T4RDock.UI.ViewModels.Notification
{
    /// <summary>
    /// A notification the product screen shows about the product's licence
    /// </summary>
    public interface INotificationViewModel
    {
        /// <summary>
        /// Null when there is nothing to tell, such as a group without a paid product that has an
        /// end date.
        /// </summary>
        string Text { get; }
    }
}
