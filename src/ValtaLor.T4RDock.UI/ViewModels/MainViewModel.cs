/*
 * Drives the dock pane. It loads the store catalogue over the web, merges it with the apps
 * recorded as installed, links apps to products and products to groups, and keeps the result in
 * Products and in the activation view model. Other views ask for navigation, installs and
 * uninstalls by publishing events that the constructor subscribes to. Each install or uninstall
 * ends in Refresh, which reloads the catalogue and reopens the shown view with the new objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ac.Dock.AppRemover.Model.Install;
using Prism.Events;
using ValtaLor.T4RDock.Activation;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Data.Repositories;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.BaseClasses;
using ValtaLor.T4RDock.Models.DTO;
using ValtaLor.T4RDock.Models.ExtensionMethods;
using ValtaLor.T4RDock.Repositories;
using ValtaLor.T4RDock.Services;
using ValtaLor.T4RDock.Services.Installation;
using ValtaLor.T4RDock.Services.Logger;
using ValtaLor.T4RDock.Services.Utils;
using ValtaLor.T4RDock.Themes;
using ValtaLor.T4RDock.UI.Controllers;

namespace ValtaLor.T4RDock.UI.ViewModels
{
    /// <summary>
    /// The dock pane: the store's products, the view shown, and installing, updating and uninstalling products
    /// </summary>
    public class MainViewModel : ModelBase
    {
        /// <summary>
        /// Guid of the product OpenSmartBrowserFreeEvent opens; if the catalogue lacks it, the pane
        /// falls back to the apps list.
        /// </summary>
        private const string SmartBrowserFreeGuid = "3b702c08-ec53-4bcf-b579-119bfdf44b93";

        private readonly IEventAggregator _eventAggregator;
        private readonly IRepository<DockLoadingSettings> _dockLoadingSettingsRepo;
        private readonly RevitEventsController _revitEventsController;
        private readonly InstalledAppRepository _installedAppRepo;
        private readonly IRepository<NewsFeedIdProvider> _newsFeedIdRepo;
        private readonly RevitToolbarController _revitToolbarController;
        private readonly AppDownloader _appDownloader;
        private readonly AppInstaller _appInstaller;
        /// <summary>
        /// The view model shown; set only through CurrentViewModel so the detail change handler
        /// moves with it.
        /// </summary>
        private object _currentViewModel;
        private bool _isDownloading;
        private int _downloadProgress;
        private string _downloadingProductName;

        public MainViewModel(IEventAggregator eventAggregator, IRepository<DockLoadingSettings> dockLoadingSettingsRepo, RevitEventsController revitEventsController, IRepository<RecentlyUsedAppsOrderProvider> recentlyUsedAppsOrderRepo, InstalledAppRepository installedAppRepo, IRepository<NewsFeedIdProvider> newsFeedIdRepo)
        {
            _eventAggregator = eventAggregator;
            _dockLoadingSettingsRepo = dockLoadingSettingsRepo;
            _revitEventsController = revitEventsController;
            _installedAppRepo = installedAppRepo;
            _newsFeedIdRepo = newsFeedIdRepo;

            // One registry controller is shared by the installer and the toolbar controller.
            var registryController = new RegistryController();
            _appDownloader = new AppDownloader(eventAggregator);
            _appInstaller = new AppInstaller(eventAggregator, registryController);
            _revitToolbarController = new RevitToolbarController(revitEventsController, eventAggregator, registryController);
            // ActivationViewModel and RecentProducts must exist before LoadProducts, which hands
            // the catalogue to both.
            ActivationViewModel = new ActivationViewModel(eventAggregator, dockLoadingSettingsRepo, ClientInfoProvider.ConstructRepository());
            RecentProducts = new RecentProductsViewModel(recentlyUsedAppsOrderRepo);
            CancelDownloadCommand = new RelayCommand(o => _eventAggregator.GetEvent<CancelDownloadEvent>().Publish());
            HelpCommand = new RelayCommand(ShowHelp);

            _eventAggregator.GetEvent<OpenViewEvent>().Subscribe(OpenView);
            _eventAggregator.GetEvent<GoBackToAllAppsEvent>().Subscribe(() => OpenView(new OpenViewEventArgs { ViewModelType = typeof(AppsViewModel) }));
            _eventAggregator.GetEvent<OpenSmartBrowserFreeEvent>().Subscribe(() => OpenView(new OpenViewEventArgs { ViewModelType = typeof(ProductDetailViewModel), Pack = Products.FirstOrDefault(p => p.Guid == SmartBrowserFreeGuid) }));
            _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Subscribe(DownloadAndInstallSingleProduct);
            // The async lambda runs as a fire-and-forget handler; DownloadAndInstall catches the
            // errors of the download and install itself.
            _eventAggregator.GetEvent<DownloadAndInstallMultipleProductsEvent>().Subscribe(async e => await DownloadAndInstall(e.ProductsToInstall, () => _appInstaller.InstallMultipleProducts(e.ProductsToInstall)));
            // A single uninstall reuses the multi-product path with a one-item list.
            _eventAggregator.GetEvent<UninstallProductEvent>().Subscribe(e => Uninstall(new List<ProductModel> { e.Product }));
            _eventAggregator.GetEvent<UninstallMultipleProductsEvent>().Subscribe(e => Uninstall(e.ProductsToUninstall));
            _eventAggregator.GetEvent<DownloadProgressChangedEvent>().Subscribe(e =>
            {
                // Both values are bound to the pane; the finally block of DownloadAndInstall
                // zeroes the progress.
                DownloadProgress = e.Value;
                DownloadingProductName = e.ProductName;
            });

            // The catalogue loads synchronously in the constructor, before the apps list is built
            // from it.
            LoadProducts();
            OpenView(new OpenViewEventArgs { ViewModelType = typeof(AppsViewModel) });
        }

        public List<ProductModel> Products { get; private set; } = new List<ProductModel>();

        public ActivationViewModel ActivationViewModel { get; }

        public RecentProductsViewModel RecentProducts { get; }

        public ICommand CancelDownloadCommand { get; }

        public ICommand HelpCommand { get; }

        public object CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                // Unhooking the old detail view keeps a replaced view from still raising
                // CurrentView changes here.
                if (_currentViewModel is ProductDetailViewModel oldDetail)
                    oldDetail.PropertyChanged -= OnProductDetailChanged;
                _currentViewModel = value;
                if (_currentViewModel is ProductDetailViewModel detail)
                    detail.PropertyChanged += OnProductDetailChanged;
                OnPropertyChanged("CurrentViewModel");
                // CurrentView depends on CurrentViewModel, so both are announced.
                OnPropertyChanged("CurrentView");
            }
        }

        /// <summary>
        /// What the pane shows: the current view model, or the template the product screen shows in its place
        /// </summary>
        public object CurrentView => (CurrentViewModel as ProductDetailViewModel)?.CurrentTemplate ?? CurrentViewModel;

        public bool IsDownloading
        {
            get => _isDownloading;
            set { _isDownloading = value; OnPropertyChanged("IsDownloading"); }
        }

        public int DownloadProgress
        {
            get => _downloadProgress;
            set { _downloadProgress = value; OnPropertyChanged("DownloadProgress"); }
        }

        public string DownloadingProductName
        {
            get => _downloadingProductName;
            set { _downloadingProductName = value; OnPropertyChanged("DownloadingProductName"); }
        }

        private void OnProductDetailChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When the detail view swaps its template, the pane reads CurrentView again.
            if (e.PropertyName == "CurrentTemplate")
                OnPropertyChanged("CurrentView");
        }

        private void OpenView(OpenViewEventArgs args)
        {
            // A detail view needs a product, and that product's installed apps get their menus
            // loaded first. Activation reuses one instance and Updates is built fresh. Any other
            // request, including a detail view without a product, shows the apps list.
            if (args.ViewModelType == typeof(ProductDetailViewModel) && args.Pack != null)
            {
                LoadMenus(args.Pack);
                CurrentViewModel = new ProductDetailViewModel(null, args.Pack, null, _installedAppRepo, _eventAggregator, _revitEventsController, ActivationViewModel, _revitToolbarController, RecentProducts, _dockLoadingSettingsRepo);
            }
            else if (args.ViewModelType == typeof(ActivationViewModel))
                CurrentViewModel = ActivationViewModel;
            else if (args.ViewModelType == typeof(UpdatesViewModel))
                CurrentViewModel = new UpdatesViewModel(this, _appInstaller);
            else
                CurrentViewModel = new AppsViewModel(_eventAggregator, Products);
        }

        /// <summary>
        /// Loads the commands of the product's installed apps from their assemblies
        /// </summary>
        private void LoadMenus(ProductModel product)
        {
            // UiApp may still be null here if Revit has not idled yet; the loader receives it as
            // is.
            var menuLoader = new DockableMenuLoader(_eventAggregator, _revitEventsController.UiApp);
            // Apps whose menu is already loaded are skipped, and one app failing is logged without
            // stopping the others.
            foreach (var app in product.GetSingleApps().Where(a => a.IsInstalled() && a.Menu == null))
            {
                try
                {
                    if (app.Assembly == null)
                        app.LoadAssembly();
                    menuLoader.LoadMenus(app);
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("The commands of " + app + " could not be loaded", ex);
                }
            }
        }

        /// <summary>
        /// Help for the product shown, else the general help
        /// </summary>
        private void ShowHelp(object obj)
        {
            var licenses = ActivationViewModel.GetAllActiveLicenses();
            var product = (CurrentViewModel as ProductDetailViewModel)?.CurrentProduct;
            if (product != null)
            {
                // A group lists the names of its products, so a group of A and B gives A, B; a
                // product gives its own name.
                var names = product.Type == ProductType.ProductGroup ? product.Products.Select(p => p.Name).ToList() : new List<string> { product.Name };
                _eventAggregator.GetEvent<ShowHelpForProductEvent>().Publish(new ShowHelpForProductEventArgs { ProductNameList = names, ActiveLicenses = licenses });
            }
            else
            {
                // With no product shown, the current view is replaced by a product view built from
                // every catalogue name, the active licences and the recent products.
                CurrentViewModel = new ProductDetailViewModel(_eventAggregator, Products.Select(p => p.Name).ToList(), licenses, RecentProducts);
            }
        }

        /// <summary>
        /// Reads the store's catalogue: its features are the apps, the other products name their apps and products
        /// </summary>
        private void LoadProducts()
        {
            // Starts empty so a failed download still leaves Products, the activation view and the
            // recent list with a list, just an empty one.
            var products = new List<ProductModel>();
            try
            {
                var source = JsonDeserializer<AppStoreSource>.DeserializeJsonFromUrl(AppStoreSourceConstants.GetAppStoreSourceUrl());
                var installedApps = _installedAppRepo.GetInstalledApps();
                // Descriptions of type Feature become apps with install state; every other
                // description becomes a ProductModel.
                var apps = source.Products.Where(d => d.Type == nameof(ProductType.Feature)).Select(d => CreateApp(d, installedApps)).ToList();
                var descriptions = source.Products.Where(d => d.Type != nameof(ProductType.Feature)).ToList();
                // An unknown type falls back to Product, and only text that parses as true marks a
                // root; Features match by guid ignoring case or by exact name.
                products = descriptions.Select(d => new ProductModel
                {
                    Guid = d.Guid,
                    Name = d.Name,
                    Version = d.Version,
                    IconUrl = d.IconUrl,
                    HelpUrl = d.HelpUrl,
                    VideoUrl = d.VideoUrl,
                    Type = Enum.TryParse(d.Type, true, out ProductType type) ? type : ProductType.Product,
                    IsRootProduct = bool.TryParse(d.IsRootProduct, out var isRoot) && isRoot,
                    Size = ParseSize(d.Size),
                    Features = apps.FindAll(a => Names(d.Features, a.Guid, a.Name))
                }).ToList();
                // Second pass, since members can only be found once every product exists; index i
                // lines up because products was built from descriptions in order.
                for (int i = 0; i < products.Count; i++)
                {
                    products[i].Products = products.FindAll(p => Names(descriptions[i].Products, p.Guid, p.Name));
                }
                // Third pass, after every Products list is set.
                products.ForEach(p => p.ProductGroups = products.GetProductGroupsByProduct(p));
            }
            catch (Exception ex)
            {
                // A failure after the products were built keeps the partly linked list.
                LoggerInternal.WriteLine("The store's catalogue could not be read", ex);
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs { Message = ex.Message });
            }
            // The same list goes to the activation view, whose Refresh receives null, and to the
            // recent products.
            Products = products;
            ActivationViewModel.Products = products;
            ActivationViewModel.Refresh(null);
            RecentProducts.Load(products);
        }

        private static bool Names(List<string> names, string guid, string name)
        {
            // A null list matches nothing; for names ABC a guid abc matches, but a name abc does
            // not.
            return names != null && names.Any(n => string.Equals(n, guid, StringComparison.OrdinalIgnoreCase) || n == name);
        }

        private static double ParseSize(string size)
        {
            // Invariant culture, so 12.5 reads as 12.5 on any machine; null or unreadable text
            // gives 0.
            return double.TryParse(size, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        /// <summary>
        /// An app of the catalogue, with its install state from the installed app of the same guid
        /// </summary>
        private static AppModel CreateApp(ProductDescription description, List<AppModel> installedApps)
        {
            // An unknown commerce type defaults to Commercial.
            var app = new AppModel
            {
                Guid = description.Guid,
                Name = description.Name,
                AppShortName = description.AppShortName,
                Version = description.Version,
                InstallerUrl = description.InstallerUrl,
                HelpUrl = description.HelpUrl,
                RevitToolbarTabName = description.RevitToolbarTabName,
                RevitToolbarPanelName = description.RevitToolbarPanelName,
                Size = ParseSize(description.Size),
                AppCommerceType = Enum.TryParse(description.ProductCommerceType, true, out AppCommercialType commerceType) ? commerceType : AppCommercialType.Commercial
            };
            // The installed record is found by guid, ignoring case.
            var installed = installedApps.Find(a => string.Equals(a.Guid, app.Guid, StringComparison.OrdinalIgnoreCase));
            if (installed != null)
            {
                // Versions that both parse compare numerically, so installed 1.9 against store
                // 1.10 needs an update; if either fails to parse, any difference in the text
                // counts as needing one.
                var older = Version.TryParse(installed.Version, out var installedVersion) && Version.TryParse(app.Version, out var storeVersion)
                    ? installedVersion < storeVersion
                    : installed.Version != app.Version;
                app.AppInstallStatus = older ? AppStoreStatus.InstalledOnPcNeedsUpdate : AppStoreStatus.InstalledOnPcLatest;
                // Where and how the app is installed comes from the installed record, not from the
                // catalogue.
                app.AssemblyLocation = installed.AssemblyLocation;
                app.AssemblyName = installed.AssemblyName;
                app.ClassName = installed.ClassName;
                app.IconLocation = installed.IconLocation;
                app.InstallPathFinal = installed.InstallPathFinal;
                app.BelongsToProductGroups = installed.BelongsToProductGroups;
            }
            return app;
        }

        private async void DownloadAndInstallSingleProduct(DownloadAndInstallSingleProductEventArgs args)
        {
            // Searches the given group's products, else the whole catalogue, by guid or name; no
            // match does nothing.
            var product = (args.ProductGroup?.Products ?? Products).FirstOrDefault(p => p.Guid == args.ProductGuid || p.Name == args.ProductName);
            if (product != null)
                await DownloadAndInstall(new List<ProductModel> { product }, () => _appInstaller.InstallProduct(product));
        }

        /// <summary>
        /// Downloads the products' apps, installs what was downloaded, then shows the new install state
        /// </summary>
        public async Task DownloadAndInstall(List<ProductModel> products, Func<List<AppModel>> install)
        {
            // The flag stays set for the whole download and install, and the finally block clears
            // it even on failure.
            IsDownloading = true;
            try
            {
                var downloadedApps = await _appDownloader.DownloadMultipleProducts(products);
                // Install runs only when at least one app was downloaded; a null result counts as
                // none.
                if (downloadedApps?.Count > 0)
                    install();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs { Message = ex.Message });
            }
            finally
            {
                DownloadProgress = 0;
                // Refresh runs on success and on failure alike, so the pane shows the install
                // state that follows the attempt.
                Refresh();
                IsDownloading = false;
            }
        }

        /// <summary>
        /// Removes each installed app of the products: its files, its empty folders and its registry key
        /// </summary>
        private void Uninstall(List<ProductModel> products)
        {
            var installedApps = _installedAppRepo.GetInstalledApps();
            // Only apps with an installed record are removed; the others are skipped.
            foreach (var app in products.GetSingleApps())
            {
                var installed = installedApps.Find(a => string.Equals(a.Guid, app.Guid, StringComparison.OrdinalIgnoreCase));
                if (installed == null)
                    continue;
                // The uninstall reads the install record InstallInfo.xml from the app's own
                // install folder.
                var uninstallService = new UninstallService(Path.Combine(installed.InstallPathFinal, "InstallInfo.xml"), installed.InstallPathFinal);
                // Without that record a blank one is used, so the registry key below is still
                // removed.
                uninstallService.Info = uninstallService.Info ?? new InstallInfo();
                uninstallService.Info.AddedRegistryKeys.Add(installed.Guid);
                // A failed app publishes the service's error message, and the loop moves on to the
                // next app.
                if (uninstallService.UninstallApp(uninstallService.Info.UsedRootFolders, false) != InstallResult.Completed)
                    _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs { Message = uninstallService.ErrorMessage });
            }
            // One refresh after all apps, not one per app.
            Refresh();
        }

        /// <summary>
        /// Reads the catalogue and the install state again, and shows the view shown before with them
        /// </summary>
        private void Refresh()
        {
            // The guid is taken before LoadProducts, which builds new product objects, so the
            // detail view reopens on the fresh instance.
            var shownGuid = (CurrentViewModel as ProductDetailViewModel)?.CurrentProduct?.Guid;
            LoadProducts();
            var shown = Products.FirstOrDefault(p => p.Guid == shownGuid);
            // The Apps and Updates lists are rebuilt from the new catalogue; any other view, such
            // as activation, stays as it is.
            if (shown != null)
                OpenView(new OpenViewEventArgs { ViewModelType = typeof(ProductDetailViewModel), Pack = shown });
            else if (CurrentViewModel is AppsViewModel || CurrentViewModel is UpdatesViewModel)
                OpenView(new OpenViewEventArgs { ViewModelType = CurrentViewModel.GetType() });
        }
    }
}
