/*
 * Prism publish-subscribe events that let the dock's parts signal each other without direct
 * references. Each event that carries data has its own argument class beside it, and events
 * without data derive from the plain PubSubEvent.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using ValtaLor.T4RDock.Models;

namespace ValtaLor.T4RDock.Events
{
    public class OpenViewEvent : PubSubEvent<OpenViewEventArgs> { }

    public class OpenViewEventArgs
    {
        public Type ViewModelType { get; set; }
        public ProductModel Pack { get; set; }
    }

    public class GoBackToAllAppsEvent : PubSubEvent { }

    public class OpenSmartBrowserFreeEvent : PubSubEvent { }

    public class DownloadAndInstallSingleProductEvent : PubSubEvent<DownloadAndInstallSingleProductEventArgs> { }

    public class DownloadAndInstallSingleProductEventArgs
    {
        public string ProductName { get; set; }
        public string ProductGuid { get; set; }
        public ProductModel ProductGroup { get; set; }
    }

    public class DownloadAndInstallMultipleProductsEvent : PubSubEvent<DownloadAndInstallMultipleProductsEventArgs> { }

    public class DownloadAndInstallMultipleProductsEventArgs
    {
        public List<ProductModel> ProductsToInstall { get; set; }
    }

    public class DownloadProgressChangedEvent : PubSubEvent<DownloadProgressChangedEventArgs> { }

    public class DownloadProgressChangedEventArgs
    {
        public int Value { get; set; }
        public string ProductName { get; set; }
    }

    public class CancelDownloadEvent : PubSubEvent { }

    public class UninstallProductEvent : PubSubEvent<UninstallProductEventArgs> { }

    public class UninstallProductEventArgs
    {
        public ProductModel Product { get; set; }
    }

    public class UninstallMultipleProductsEvent : PubSubEvent<UninstallMultipleProductsEventArgs> { }

    public class UninstallMultipleProductsEventArgs
    {
        public List<ProductModel> ProductsToUninstall { get; set; }
    }

    /// <summary>
    /// ActivationViewModel publishes this with the exception's message when a borrow or a release
    /// fails.
    /// </summary>
    public class ErrorOccuredEvent : PubSubEvent<ErrorOccuredEventArgs> { }

    public class ErrorOccuredEventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// ActivationViewModel subscribes to this to register a free tool; the GUID is looked up in
    /// Products and compared with lowercase GUIDs.
    /// </summary>
    public class StartFreeToolActivationEvent : PubSubEvent<StartFreeToolActivationEventArgs> { }

    public class StartFreeToolActivationEventArgs
    {
        public string PackName { get; set; }
        public string PackGuid { get; set; }
    }

    /// <summary>
    /// ActivationViewModel passes the product's name to the network server; a null product sends a
    /// null name.
    /// </summary>
    public class BorrowLicenseEvent : PubSubEvent<BorrowLicenseEventArgs> { }

    public class BorrowLicenseEventArgs
    {
        public ProductModel ProductToBorrow { get; set; }
    }

    /// <summary>
    /// Carries no product; ActivationViewModel releases through the distributor address alone.
    /// </summary>
    public class ReleaseLicenseEvent : PubSubEvent { }

    /// <summary>
    /// ActivationViewModel publishes this after every borrow or release, whether it succeeded or
    /// failed.
    /// </summary>
    public class CloseLicenseBorrowingEvent : PubSubEvent { }

    public class ShowHelpForProductEvent : PubSubEvent<ShowHelpForProductEventArgs> { }

    public class ShowHelpForProductEventArgs
    {
        public List<string> ProductNameList { get; set; }
        public List<LicenseItemModel> ActiveLicenses { get; set; }
    }
}
