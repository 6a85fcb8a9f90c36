/*
 * Downloads product icons and app installers, and reports progress, errors and cancellation
 * through Prism events. DownloadMultipleProducts fetches each product's icons first, then picks
 * which of its apps to fetch and stores them in _appsForDownload before DownloadAppsInternalAsync
 * saves their installers to a temporary folder. The _client field holds the WebClient currently in
 * use, which lets the CancelDownload event handler stop it. _downloadingProduct and
 * _appsForDownload let the progress handler find the running download. A single failed app
 * download makes the whole call return null.
 */
using ValtaLor.MsiAppInstaller;
using ValtaLor.MsiAppInstaller.Models;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.ExtensionMethods;
using ValtaLor.T4RDock.Mui;
using ValtaLor.T4RDock.Services.Logger;
using ValtaLor.Utilities;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ValtaLor.T4RDock.Services.Installation
{
    public class AppDownloader : IAppDownloader
    {
        /// <summary>
        /// Used to subscribe to cancel requests and to publish progress and error events back to
        /// the UI.
        /// </summary>
        Prism.Events.IEventAggregator _eventAggregator;
        /// <summary>
        /// Product whose apps are downloading now; the progress handler reads its name for each
        /// progress event.
        /// </summary>
        private ProductModel _downloadingProduct;
        /// <summary>
        /// Apps queued for the product being processed, rebuilt for each product;
        /// DownloadAppsInternalAsync and the progress handler both read it.
        /// </summary>
        private List<AppModel> _appsForDownload;
        /// <summary>
        /// Client of the download in progress, reassigned for every icon and installer;
        /// CancelDownload cancels whichever one this holds.
        /// </summary>
        private WebClient _client;

        /// <param name="eventAggregator"></param>
        public AppDownloader(IEventAggregator eventAggregator)
        {
            // Subscribing here means a CancelDownloadEvent published anywhere stops the current
            // transfer for as long as this instance exists.
            _eventAggregator = eventAggregator;
            //subscribe to events
            _eventAggregator.GetEvent<CancelDownloadEvent>().Subscribe(CancelDownload);
        }

        /// <summary>
        /// Downloads single product
        /// </summary>
        /// <param name="product">Product to download</param>
        /// <returns>Task<List<AppModel>> Downloaded apps succesfully</returns>
        public async Task<List<AppModel>> DownloadSingleProduct(ProductModel product)
        {
            // Wraps the product in a one-item list so single and batch downloads share the same
            // filtering, return rules and null-on-failure behaviour.
            return await DownloadMultipleProducts(new List<ProductModel>()
            {
                product
            });
        }

        /// <summary>
        /// Downloads multiple products
        /// </summary>
        /// <param name="products">Products to download</param>
        /// <returns>Task<List<AppModel>> Downloaded apps succesfully</returns>
        public async Task<List<AppModel>> DownloadMultipleProducts(List<ProductModel> products)
        {
            // Collects downloads across all products, so it also serves as the duplicate check for
            // apps shared by several products.
            var downloadedSuccesfully = new List<AppModel>();
            foreach (var product in products)
            {
                // Null entries are skipped rather than aborting the whole batch.
                if (product is null) continue;
                //icons have to be downloaded even if there are already installed apps
                await DownloadProductIcon(product);

                //download some icons
                if (product.ProductGroups?.Count > 0)
                {
                    // Group icons are fetched the same way as the product icon; failures are only
                    // logged, so they never stop app downloads.
                    foreach (var g in product.ProductGroups)
                    {
                        await DownloadProductIcon(g);
                    }
                }

                // Reset per product so the progress handler and DownloadAppsInternalAsync only see
                // this product's apps.
                _appsForDownload = new List<AppModel>();
                //this contains apps for download
                var singleApps = product.GetSingleApps();
                foreach (var a in singleApps)
                {
                    if (a is null) continue;
                    //skip if app that is checked is already downloaded from some other product
                    var alreadyDownloaded = downloadedSuccesfully.Any(x => x.Guid == a.Guid);
                    if (alreadyDownloaded)
                    {
                        continue;
                    }
                    //Apps that are not activated should not be downloaded
                    //free and trial apps can be downloaded
                    bool appCannotBeDownloaded = !a.IsAppActivated && a.AppCommerceType != AppCommercialType.Free && a.AppCommerceType != AppCommercialType.Trial;
                    if (appCannotBeDownloaded)
                    {
                        continue;
                    }
                    //apps that are already up to date should not be downloaded
                    //apps that can be remotely updated via 'InstallPermission' have 'AppInstallStatus' property set as 'AppStoreStatus.InstalledOnPcNeedsUpdate' while others installed on the system don't
                    if (a.AppInstallStatus != AppStoreStatus.InstalledOnPcLatest || a.AppInstallStatus == AppStoreStatus.InstalledOnPcNeedsUpdate)
                    {
                        _appsForDownload.Add(a);
                    }
                }

                // Products with nothing to download are skipped without calling
                // DownloadAppsInternalAsync, which would otherwise publish a "no valid url" error.
                if (_appsForDownload.Count > 0)
                {
                    _downloadingProduct = product;
                    // Returns null on any failure or cancellation, and a list only when every
                    // queued app with a URL succeeded.
                    var appsDownloaded = await DownloadAppsInternalAsync();
                    if (appsDownloaded?.Count > 0)
                    {
                        downloadedSuccesfully.AddRange(appsDownloaded);
                    }
                    else
                    {//downloaded one app was not successful, so don't return unknown number of downloaded apps
                        // One failed product discards the apps already downloaded for earlier
                        // products, so callers get either a complete list or null.
                        return null;
                    }
                }
            }

            // Empty when nothing needed downloading, which callers can tell apart from null, the
            // failure result.
            return downloadedSuccesfully;
        }

        /// <summary>
        /// Internal method to download all apps.
        /// </summary>
        /// <returns>Task<List<AppModel>> Downloaded apps succesfully</returns>
        private async Task<List<AppModel>> DownloadAppsInternalAsync()
        {
            // Filled in queue order; it is returned only if its count matches the queue.
            var downloadedSuccesfully = new List<AppModel>();
            //download all apps
            if (!_appsForDownload.IsNullOrEmptyIList())
            {
                // Every app of the product goes into this same folder; files with the same name
                // are replaced by the later download.
                var tempFolder = InputOutputUtils.GetTemporaryPath();
                try
                {
                    LoggerInternal.WriteLine("Downloading apps to " + tempFolder);

                    Directory.CreateDirectory(tempFolder);
                    // Checked after the create call so a folder that still does not exist is
                    // reported to the user instead of failing on the first file.
                    if (Directory.Exists(tempFolder))
                    {
                        foreach (var app in _appsForDownload)
                        {
                            //no use case but just in case
                            if (string.IsNullOrEmpty(app.InstallerUrl))
                                continue;

                            // DownloadAppAsync catches its own exceptions, so the file check below
                            // is the only way to tell whether the download worked.
                            await DownloadAppAsync(app, tempFolder);

                            // Success means the installer path was set and the file is on disk; a
                            // failed or cancelled transfer leaves AppInstallerLocation unset.
                            if (!string.IsNullOrWhiteSpace(app.AppInstallerLocation) && InputOutputUtils.FileExists(app.AppInstallerLocation))
                            {
                                LoggerInternal.WriteLine(
                                    $"App downloaded - {app}");
                                downloadedSuccesfully.Add(app);
                            }
                            else
                            {
                                LoggerInternal.WriteLine($"Failed to download {app}");
                                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                                {
                                    Message = MuiHelper.TranslateText("messageCouldNotCompleteDownload", "Could not complete download.")
                                });
                                LoggerInternal.WriteLine($"AppDownloader: Download failure, not all apps downloaded");

                                // The first failed app stops the rest of the queue; the error
                                // event was already published, so the caller just sees null.
                                return null;
                            }
                        }

                        // Apps skipped for an empty InstallerUrl leave the counts unequal, so such
                        // a batch falls through to the null at the end.
                        if (_appsForDownload.Count == downloadedSuccesfully.Count)
                        {
                            return downloadedSuccesfully;
                        }
                    }
                    else
                    {
                        LoggerInternal.WriteLine("Failed to create temporary download folder - " + tempFolder);
                        _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                        {
                            Message = MuiHelper.TranslateText("messageCouldNotCreateTemporaryFolder", "Could not create temporary folder for downloads")
                        });
                        return null;
                    }


                }
                catch (Exception ex)
                {
                    string message = "";
                    // The cancellation exception message is replaced with a friendlier text; any
                    // other exception message is shown to the user as is.
                    if (ex.Message == "The request was aborted: The request was canceled.")
                    {
                        message = "Operation cancelled by user";
                    }
                    else
                    {
                        message = ex.Message;
                    }
                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                    {
                        Message = message
                    });
                    LoggerInternal.WriteLine($"AppDownloader: Download failure", ex);
                    return null;
                }
            }
            else
            {
                LoggerInternal.WriteLine("No apps for download");
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                {
                    Message = MuiHelper.TranslateText("messageNoValidUrlForApps", "No valid url for apps was found")
                });
                return null;
            }

            // Reached when some queued apps had no InstallerUrl and so were never counted as
            // downloaded.
            return null;
        }

        /// <summary>
        /// Downloads single app.
        /// </summary>
        /// <param name="app">App to download</param>
        /// <param name="tempFolder">Folder to save app.</param>
        /// <returns>Task<AppModel> Downloaded app</returns>
        private async Task<AppModel> DownloadAppAsync(AppModel app, string tempFolder)
        {
            //download file from url, regardless if its icon or installer
            using (_client = new WebClient())
            {
                try
                {
                    // Publishes a cancellation message when the transfer ends in a cancelled
                    // state.
                    _client.DownloadFileCompleted += OnDownloadCompleted;
                    var urlPath = app.InstallerUrl;
                    try
                    {
                        var targetUri = new Uri(urlPath);
                        // GetProxy hands back the destination itself when no proxy applies; in
                        // that case the client keeps its default proxy setting.
                        var proxyInUse = WebRequest.DefaultWebProxy.GetProxy(targetUri);
                        if (!Equals(proxyInUse, urlPath))
                        {
                            // Uses the system proxy address together with the logged-on user's
                            // network credentials, so authenticating proxies accept the request.
                            var proxy = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(targetUri), false)
                            {
                                Credentials = CredentialCache.DefaultNetworkCredentials
                            };
                            _client.Proxy = proxy;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A proxy lookup failure is only logged; the download still tries with the
                        // client's default proxy.
                        LoggerInternal.WriteLine($"Download app - {app} failure", ex);
                    }

                    var filename = Path.GetFileName(new Uri(urlPath).LocalPath);
                    var fullPathToInstaller = Path.Combine(tempFolder, filename);

                    // A file left from an earlier run would pass the existence check after the
                    // download, so it is removed first.
                    if (InputOutputUtils.FileExists(fullPathToInstaller))
                    {
                        InputOutputUtils.DeleteFile(fullPathToInstaller);
                    }

                    // The progress handler is attached only for installers, so icon downloads
                    // publish no progress events.
                    _client.DownloadProgressChanged += OnDownloadProgressChangedTask;

                    // A failure or cancellation here lands in the catch below, so
                    // AppInstallerLocation stays unset.
                    await _client.DownloadFileTaskAsync(new Uri(urlPath), fullPathToInstaller);

                    if (InputOutputUtils.FileExists(fullPathToInstaller))
                    {
                        app.AppInstallerLocation = fullPathToInstaller;
                    }
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine($"Download app - {app} failure", ex);
                }

                // The same instance is returned whether or not the download worked; callers must
                // check AppInstallerLocation.
                return app;
            }
        }

        /// <summary>
        /// Downloads icon for product
        /// </summary>
        /// <param name="product">Product for which we download
        /// icon</param>
        /// <returns>Task</returns>
        private async Task DownloadProductIcon(ProductModel product)
        {
            // Every exception is logged and swallowed, so an icon problem never stops the
            // product's app downloads.
            try
            {
                //icon is always downloaded for multi and single commerce type
                var iconUrl = product.IconUrl;

                //no icon url, new image will be picked for pane
                if (!string.IsNullOrEmpty(iconUrl) && string.IsNullOrEmpty(product.IconLocation))
                {
                    // The root folder depends on the install-in-ProgramData setting; icons go
                    // under the dock tools folder for the current version.
                    var appspath = AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData, Environment.SpecialFolderOption.None);
                    var dockToolsFolder = Path.Combine(appspath, AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion);
                    var dockPackIconFolder = Path.Combine(dockToolsFolder, AppInstallConstants.PackIconFolder);

                    // Assigning the field lets CancelDownload also stop an icon transfer.
                    using (_client = new WebClient())
                    {//use client for downloading file
                        _client.DownloadFileCompleted += OnDownloadCompleted;
                        //handle proxy
                        var urlPath = iconUrl;
                        try
                        {
                            var targetUri = new Uri(urlPath);
                            var proxyInUse = WebRequest.DefaultWebProxy.GetProxy(targetUri);
                            // Same proxy choice as for installers, except that failures here are
                            // ignored without logging.
                            if (!Equals(proxyInUse, urlPath))
                            {
                                var proxy = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(targetUri),
                                    false)
                                {
                                    Credentials =
                                        CredentialCache.DefaultNetworkCredentials
                                };
                                _client.Proxy = proxy;
                            }
                        }
                        catch
                        {
                            //skip
                        }

                        // The icon file is named after the product, so products with the same name
                        // write to the same file.
                        var filename = product.Name + ".png";
                        var fullPathToIcon = Path.Combine(dockPackIconFolder, filename);
                        if (InputOutputUtils.FileExists(fullPathToIcon))
                        {
                            InputOutputUtils.DeleteFile(fullPathToIcon);
                        }

                        try
                        {
                            // A failure to create the folder or to download is logged, and
                            // IconLocation is simply left empty.
                            Directory.CreateDirectory(dockPackIconFolder);
                            //download icon if it exists or the url isnt empy and the icon does not exist at the filepath
                            if (Directory.Exists(dockPackIconFolder) && !File.Exists(fullPathToIcon))
                            {
                                await _client.DownloadFileTaskAsync(new Uri(iconUrl), fullPathToIcon);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerInternal.WriteLine(
                                $"AppDownloader: Download failure", ex);
                        }

                        // IconLocation is set only when the file really exists; a later call then
                        // skips this product because the location is no longer empty.
                        if (InputOutputUtils.FileExists(fullPathToIcon))
                        {
                            product.IconLocation = fullPathToIcon;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine(
                    $"AppDownloader: Product - {product}, Icon Download failure", ex);
            }
        }

        /// <summary>
        /// Triggered on download completed, func signature has to match.
        /// Reports cancelled download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Only the cancelled case is reported; errors are handled by the callers that await
            // the download.
            if (e.Cancelled)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                {
                    Message = MuiHelper.TranslateText("messageOperationCancelledByUser", "Operation cancelled by user")
                });
            }
        }

        /// <summary>
        /// Triggered when donwload progress has changed, func
        /// signature has to match. This method
        /// publishes event that fires PropertyChanged, and modifies
        /// progress bar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDownloadProgressChangedTask(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            try
            {
                //we just need some async operation to
                //get access to UserState
                var obj = e.UserState as System.Threading.Tasks.TaskCompletionSource<object>;

                //we couldnt fetch Async task
                if (obj is null || obj.Task is null || obj.Task.AsyncState is null || _appsForDownload.Count == 0)
                {
                    // Progress that cannot be tied to a request, or that arrives when no apps are
                    // queued, is ignored.
                    return;
                }

                //some not our app, for updating
                var app = _appsForDownload.Find(x => x.InstallerUrl == (obj.Task.AsyncState as Uri)?.OriginalString);
                if (app is null)
                    return;

                // The percentage applies to the single file in progress and is labelled with the
                // product name, not the app.
                _eventAggregator.GetEvent<DownloadProgressChangedEvent>().Publish(new ValtaLor.T4RDock.Events.DownloadProgressChangedEventArgs()
                {
                    Value = e.ProgressPercentage,
                    ProductName = _downloadingProduct.Name
                });
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than thrown, since they would otherwise surface
                // from the WebClient event callback.
                LoggerInternal.WriteLine(ex);
            }
        }

        /// <summary>
        /// Cancel current download
        /// </summary>
        private void CancelDownload()
        {
            // Before the first download the field is null and a cancel request does nothing.
            if (_client != null)
            {
                // Asks the client to stop asynchronously; the awaiting download then ends through
                // the completed handler and its caller's exception handling.
                _client.CancelAsync();
            }
        }
    }
}
