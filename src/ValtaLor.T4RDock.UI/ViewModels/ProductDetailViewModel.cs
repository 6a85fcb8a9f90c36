/*
 * Drives the detail page for a single product or a product group inside a docked panel in Revit.
 * Most commands do not do the work themselves; they publish Prism events through the event
 * aggregator. The main constructor copies toolbar settings from the installed-app repository onto
 * the product, merges member feature licences for groups and picks a notification view model. It
 * also decides whether CurrentTemplate shows this view or the activation view for a free tool's
 * first opening. CurrentProduct is shared state: expanding a group member swaps it and parks the
 * group in ParentProduct, closing the info panel swaps it back, and each swap moves the
 * PropertyChanged handler that refreshes borrowed status. A second constructor builds only a
 * help-and-support template.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ValtaLor.T4RDock.Activation;
using ValtaLor.T4RDock.Models.BaseClasses;
using System.Windows.Input;
using Ac.AppApi;
using Ac.AppApi.Controllers.Interfaces;
using Ac.AppApi.Models.Menu;
using Ac.AppApi.Models.Menu.Enums;
using ValtaLor.T4RDock.Data.Interfaces;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Repositories;
using ValtaLor.T4RDock.Services;
using ValtaLor.T4RDock.Services.WebServices;
using ValtaLor.T4RDock.UI.Controllers;
using ValtaLor.T4RDock.UI.ViewModels.Notification;
using ValtaLor.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Autodesk.Windows;
using ValtaLor.T4RDock.Data.DataProviders;

namespace ValtaLor.T4RDock.UI.ViewModels
{
    /// <summary>
    /// View model for the product detail view
    /// </summary>
    public class ProductDetailViewModel : ModelBase, IViewModel
    {

        #region Private attributes
        private Controllers.RevitEventsController _revitEventsController;
        private IEventAggregator _eventAggregator;
        private IActivationViewModel _activationViewModel;
        private ProductModel _currentProduct;
        /// <summary>
        /// The view model the view renders: this instance, the activation view model, or a
        /// help-and-support view model.
        /// </summary>
        private IViewModel _currentTemplate;
        private RecentProductsViewModel _recentProductsViewModel;
        private INotificationViewModel _notificationWindow;
        private RevitToolbarController _revitToolbarController;
        private bool _productInfoVisible;
        private bool _openedFromLicenseList;
        /// <summary>
        /// Holds the group while one of its members is shown; null when no member is expanded,
        /// which is how CloseProductInfo chooses its path.
        /// </summary>
        private ProductModel _parentProduct;
        /// <summary>
        /// Passed through unchanged on the single-product install event for non-group products.
        /// </summary>
        private ProductModel _productGroup;
        private bool _updateAvailableVisible;
        private bool _isLicenseBorrowingMode;
        private bool _isBorrowed;
        private string _borrowedUntil;
        /// <summary>
        /// Optional; when null, both the constructor and CheckIfFreeTool skip the free-tool
        /// first-open checks.
        /// </summary>
        private IRepository<DockLoadingSettings> _dockLoadingSettingsProvider;
        private IInstalledAppRepository _installedAppRepo;
        private string _productDisplayName;
        private bool _isProductInstalled;
        #endregion

        #region Public attributes
        public System.Windows.Threading.Dispatcher ParentDispatcher { get; set; }
        public bool ProductInfoVisible
        {
            get => _productInfoVisible;
            set
            {
                _productInfoVisible = value;
                OnPropertyChanged("ProductInfoVisible");
            }
        }

        public bool IsProductInstalled
        {
            get => _isProductInstalled;
            set
            {
                _isProductInstalled = value;
                OnPropertyChanged("IsProductInstalled");
            }
        }

        public ICommand OpenPackInfoCommand { get; private set; }
        public ICommand MenuItemSelectedCommand { get; private set; }
        public ICommand OpenSmartBrowserFreeCommand { get; private set; }
        public ICommand OpenAppCommand { get; private set; }
        public ICommand ToggleRevitRibbonCommand { get; private set; }
        public ICommand BackToAllAppsCommand { get; private set; }
        public ICommand ReadDocumentationCommand { get; private set; }
        public ICommand WatchTutorialsCommand { get; private set; }
        public ICommand ManageAllLicensesCommand { get; private set; }
        public ICommand CloseProductInfoCommand { get; private set; }
        public RelayCommandWithRS InstallProductCommand { get; private set; }
        public RelayCommandWithRS UninstallProductCommand { get; private set; }
        public ICommand DisplayExpandedProductInfoCommand { get; private set; }
        public ICommand BorrowLicenseCommand { get; private set; }
        public ICommand ReleaseLicenseCommand { get; private set; }
        public ICommand CloseUpdateAvailableNotificationCommand { get; private set; }
        public ICommand OpenFeatureInfoCommand { get; private set; }
        public ICommand CheckIfFreeToolCommand { get; private set; }
        public ICommand OpenUpdatesViewCommand { get; private set; }
        public ObservableCollection<ProductModel> RecentlyUsedProducts { get; set; }

        public LicenseListItemModel Lic { get; set; }
        /// <summary>
        /// The setter recomputes IsProductInstalled from the new value, so the installed flag
        /// follows every product swap.
        /// </summary>
        public ProductModel CurrentProduct {
            get { return _currentProduct; }
            set
            {
                _currentProduct = value;
                OnPropertyChanged("CurrentProduct");
                IsProductInstalled = CurrentProduct.IsInstalled();
            }
        }
        public ProductModel ParentProduct
        {
            get { return _parentProduct; }
            set
            {
                _parentProduct = value;
                OnPropertyChanged("ParentProduct");
            }
        }

        public bool UpdateAvailableVisible
        {
            get { return _updateAvailableVisible; }
            set
            {
                _updateAvailableVisible = value;
                OnPropertyChanged("UpdateAvailableVisible");
            }
        }

        /// <summary>
        /// Read-only access to the activation view model, which the free-tool paths can also make
        /// the current template.
        /// </summary>
        public IActivationViewModel ActivationModel
        {
            get { return _activationViewModel; }
        }

        public IViewModel CurrentTemplate
        {
            get { return _currentTemplate; }
            set
            {
                _currentTemplate = value;
                OnPropertyChanged("CurrentTemplate");
            }
        }
        public INotificationViewModel NotificationWindow
        {
            get { return _notificationWindow; }
            set
            {
                _notificationWindow = value;
                OnPropertyChanged("NotificationWindow");
            }
        }
        /// <summary>
        /// When true, CloseProductInfo also refreshes licences and publishes a request for the
        /// activation view.
        /// </summary>
        public bool OpenedFromLicenseList { 
            get { return _openedFromLicenseList; }
            set
            {
                _openedFromLicenseList = value;
                OnPropertyChanged("OpenedFromLicenseList");
            }
        }
        /// <summary>
        /// Set by BorrowLicense, cleared by ReleaseLicense, CloseLicenseBorrowing and every path of
        /// CloseProductInfo.
        /// </summary>
        public bool IsLicenseBorrowingMode
        {
            get => _isLicenseBorrowingMode;
            set
            {
                _isLicenseBorrowingMode = value;
                OnPropertyChanged("IsLicenseBorrowingMode");
            }
        }
        public bool IsBorrowed
        {
            get => _isBorrowed;
            set
            {
                _isBorrowed = value;
                OnPropertyChanged("IsBorrowed");
            }
        }
        public string BorrowedUntil
        {
            get => _borrowedUntil;
            set
            {
                _borrowedUntil = value;
                OnPropertyChanged("BorrowedUntil");
            }
        }

        /// <summary>
        /// Header text of the info panel; a plain product name, or "Group - Member" while a group
        /// member is expanded.
        /// </summary>
        public string ProductDisplayName
        {
            get => _productDisplayName;
            set
            {
                _productDisplayName = value;
                OnPropertyChanged("ProductDisplayName");
            }
        }
        #endregion

        #region Constructors
        public ProductDetailViewModel(LicenseListItemModel lic, ProductModel currentProduct, ProductModel productGroup, IInstalledAppRepository installedAppRepo, IEventAggregator eventAggregator, RevitEventsController controller, IActivationViewModel activationViewModel, RevitToolbarController revitToolbarController, RecentProductsViewModel recentProducts, IRepository<DockLoadingSettings> dockLoadingSettingsProvider = null)
        {
            Lic = lic;
            _revitEventsController = controller;
            _revitToolbarController = revitToolbarController;

            _eventAggregator = eventAggregator;
            _activationViewModel = activationViewModel;
            _dockLoadingSettingsProvider = dockLoadingSettingsProvider;

            _installedAppRepo = installedAppRepo;

            // Commands are created before the product is assigned.
            LoadCommands();

            _productGroup = productGroup;
            CurrentProduct = currentProduct;

            // Copies toolbar settings onto the features before the group branch below reuses those
            // same feature objects in its merged list.
            UpdateInstalledApps();

            IsProductInstalled = CurrentProduct.IsInstalled();

            // Set Borrowed status
            SetBorrowedStatus(this, null);
            // Any property change on the displayed product re-reads its borrowed status;
            // DisplayExpandedProductInfo and CloseProductInfo move this subscription when they
            // swap products.
            CurrentProduct.PropertyChanged += SetBorrowedStatus;



            // Activation status is set first because the group filter below reads IsActivated and
            // ActivationStatus.
            _activationViewModel.SetAppActivationStatus(CurrentProduct);

            // For a group, Features is rebuilt as the union of member features, taking only
            // members that are installed, activated or in AdminMessage status, and whose every
            // feature names this group in BelongsToProductGroups.
            if (CurrentProduct.Type == ProductType.ProductGroup)
            {
                var validProducts = CurrentProduct.Products.Where(p =>
                {
                    if (p.IsInstalled())
                    {
                        if (p.IsActivated() || p.ActivationStatus == AppActivationStatus.AdminMessage)
                        {
                            return p.Features.All(f => { return f.BelongsToProductGroups.Any(g => { return g == CurrentProduct.Name; }); });
                        }
                    }
                    return false;
                }).ToList();
                // Features are keyed by Guid: the first occurrence is added, and later members can
                // only upgrade its status and licence type.
                List<AppModel> featuresList = new List<AppModel>();
                foreach (var validProduct in validProducts)
                {
                    foreach (var feature in validProduct.Features)
                    {
                        if (!featuresList.Any(a => a.Guid == feature.Guid))
                        {
                            // A Blocked feature keeps its own status and licence type but is still
                            // added. Other features take their member's values, which changes the
                            // shared AppModel object itself.
                            if (feature.ActivationStatus != AppActivationStatus.Blocked)
                            {
                                feature.ActivationStatus = validProduct.ActivationStatus;
                                feature.LicenseType = validProduct.LicenseType;
                            }
                            featuresList.Add(feature);
                        }
                        else
                        {
                            AppModel addedFeature = featuresList.Find(f => f.Guid == feature.Guid);
                            // An AdminMessage status is replaced by the first later member whose
                            // status is not AdminMessage.
                            if (addedFeature.ActivationStatus == AppActivationStatus.AdminMessage && validProduct.ActivationStatus != AppActivationStatus.AdminMessage)
                            {
                                addedFeature.ActivationStatus = validProduct.ActivationStatus;
                                addedFeature.LicenseType = validProduct.LicenseType;
                            }
                            else if (addedFeature.ActivationStatus == AppActivationStatus.Trial)
                            {
                                // Example: a feature in member A (Trial) and member B (Valid). A's
                                // pass adds it as Trial; B's pass sees Trial with a Valid member,
                                // so it becomes Valid with B's licence type.
                                if (validProduct.ActivationStatus == AppActivationStatus.Valid || validProduct.ActivationStatus == AppActivationStatus.Maintanance || validProduct.LicenseType == LicenseType.Test)
                                {
                                    addedFeature.ActivationStatus = validProduct.ActivationStatus;
                                    addedFeature.LicenseType = validProduct.LicenseType;
                                }

                            }
                        }
                    }
                }
                // Replaces the group's feature list; GoBackToAllApps and CloseProductInfo clear it
                // when leaving.
                CurrentProduct.Features = featuresList;

                foreach (var product in CurrentProduct.Products)
                {
                    // Applies to every member, not only the valid ones: a size of 0 becomes the
                    // sum of its feature sizes, e.g. features of 10 and 15 give 25.
                    if (product.Size == 0)
                    {
                        product.Features.ForEach(f =>
                        {
                            product.Size += f.Size;
                        });
                    }

                    // A single-feature member with no version takes its feature's version.
                    if(product.Features.Count == 1 && string.IsNullOrEmpty(product.Version))
                    {
                        product.Version = product.Features[0].Version;
                    }
                }

            }

            _recentProductsViewModel = recentProducts;
            this.RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;

            // Re-points the property at the shared recent-products collection whenever that
            // collection changes.
            _recentProductsViewModel.RecentlyUsedPacks.CollectionChanged += (a, e) =>
            {
                this.RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;
            };

            // Runs after the group merge; for groups it passes the member list to the group
            // expiration notification.
            SetNotificationViewModel();

            // Help requests replace the current template, and the close-borrowing event leaves
            // borrowing mode and refreshes status.
            _eventAggregator.GetEvent<ShowHelpForProductEvent>().Subscribe(ShowHelpAndSupportForProduct);
            _eventAggregator.GetEvent<CloseLicenseBorrowingEvent>().Subscribe(CloseLicenseBorrowing);

            ProductInfoVisible = false;
            // The update banner starts visible when the product needs an update and is hidden by
            // CloseUpdateAvailableNotificationCommand.
            UpdateAvailableVisible = CurrentProduct.NeedsUpdate();

            // First opening of one of three free tools: a free product that matches by name or by
            // lowercased GUID, with its first-time flag set in the loaded settings, triggers the
            // activation event and shows the activation view. Every other case shows this view.
            if(_dockLoadingSettingsProvider != null && CurrentProduct.IsFree())
            {
                var freeToolsSettings = _dockLoadingSettingsProvider.Load();
                if (((CurrentProduct.Name == "Smart Browser Freelance" || CurrentProduct.Guid == "3B702C08-EC53-4BCF-B579-119BFDF44B93".ToLower()) && freeToolsSettings.SmartBrowserFreeOpenFirstTime) ||
                    ((CurrentProduct.Name == "Smart Select" || CurrentProduct.Guid == "48EC368C-C7DC-442E-A1C9-120FEC82114D".ToLower()) && freeToolsSettings.SmartSelectFreeOpenFirstTime) ||
                    ((CurrentProduct.Name == "Cut Opening Free" || CurrentProduct.Guid == "69DC798C-B518-4E35-8C8F-945A1C157E26".ToLower()) && freeToolsSettings.CutOpeningFreeOpenFirstTime))
                {
                    // The pack name is taken from the first feature, so this path needs at least
                    // one feature.
                    _eventAggregator.GetEvent<StartFreeToolActivationEvent>().Publish(new StartFreeToolActivationEventArgs { PackName = this.CurrentProduct.Features[0].Name, PackGuid = this.CurrentProduct.Guid });
                    CurrentTemplate = _activationViewModel;
                }
                else
                {
                    CurrentTemplate = this;
                }
            }
            else
            {
                CurrentTemplate = this;
            }
        }

        /// <summary>
        /// For a product's features, or every member's features in a group, finds the installed app
        /// with the same Guid and copies its three toolbar settings. Features without a match and
        /// other product types are left unchanged.
        /// </summary>
        private void UpdateInstalledApps()
        {
            List<AppModel> installedAppRepoApps = _installedAppRepo.GetInstalledApps();

            if (CurrentProduct.Type == ProductType.Product)
            {
                foreach (AppModel feature in CurrentProduct.Features)
                {
                    var sameAppInInstalledApp = installedAppRepoApps.Find(f => f.Guid == feature.Guid);
                    if (sameAppInInstalledApp != null)
                    {
                        feature.CreateRevitToolbar = sameAppInInstalledApp.CreateRevitToolbar;
                        feature.RevitToolbarPanelName = sameAppInInstalledApp.RevitToolbarPanelName;
                        feature.RevitToolbarTabName = sameAppInInstalledApp.RevitToolbarTabName;

                    }
                }
            }
            else if (CurrentProduct.Type == ProductType.ProductGroup)
            {
                foreach (var product in CurrentProduct.Products)
                {
                    foreach (AppModel feature in product.Features)
                    {
                        var sameAppInInstalledApp = installedAppRepoApps.Find(f => f.Guid == feature.Guid);
                        if (sameAppInInstalledApp != null)
                        {
                            feature.CreateRevitToolbar = sameAppInInstalledApp.CreateRevitToolbar;
                            feature.RevitToolbarPanelName = sameAppInInstalledApp.RevitToolbarPanelName;
                            feature.RevitToolbarTabName = sameAppInInstalledApp.RevitToolbarTabName;

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Matches a network licence by product name or by full-product Guid and takes the first
        /// match. With no match, IsBorrowed and BorrowedUntil keep their previous values. Sender
        /// and arguments are ignored, so it is also called directly as (this, null).
        /// </summary>
        private void SetBorrowedStatus(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var networkLicenses = _activationViewModel.GetNetworkLicenses();
            if (networkLicenses.Any(p => p.ProductName == CurrentProduct.Name || p.ProductFull?.Guid == CurrentProduct.Guid))
            {
                var lic = networkLicenses.Where(p => p.ProductName == CurrentProduct.Name || p.ProductFull?.Guid == CurrentProduct.Guid).FirstOrDefault();
                this.IsBorrowed = lic.IsBorrowed;
                this.BorrowedUntil = lic.BorrowedUntil;
            }
        }

        /// <summary>
        /// Handler for the close-borrowing event: leaves borrowing mode, calls ManageLicenses on
        /// the activation model, then re-reads borrowed status from its network licences.
        /// </summary>
        private void CloseLicenseBorrowing()
        {
            this.IsLicenseBorrowingMode = false;
            _activationViewModel.ManageLicenses();
            SetBorrowedStatus(this, null);
        }

        /// <summary>
        /// Constructor used for the help and support view - common for all cases (solids library, tool kit, etc)
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="productNameList"></param>
        public ProductDetailViewModel(IEventAggregator eventAggregator, List<string> productNameList, List<LicenseItemModel> activeLicenses, RecentProductsViewModel recentProducts)
        {
            _eventAggregator = eventAggregator;
            // Only the event aggregator, the template and the recent-products model are set here;
            // the template is help and support from the start.
            CurrentTemplate = new HelpAndSupportViewModel(_eventAggregator, productNameList, activeLicenses, new EmailService());

            _recentProductsViewModel = recentProducts;
            this.RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;

            _recentProductsViewModel.RecentlyUsedPacks.CollectionChanged += (a, e) =>
            {
                this.RecentlyUsedProducts = _recentProductsViewModel.RecentlyUsedPacks;
            };

            LoadCommands();
        }


        /// <summary>
        /// Shows the product info panel for the current product.
        /// </summary>
        public void OpenProductInfo(object obj)
        {
            // Uses the plain product name, unlike the "Group - Member" header set by
            // DisplayExpandedProductInfo.
            this.ProductDisplayName = CurrentProduct.Name;
            this.ProductInfoVisible = true;
        }

        /// <summary>
        /// Install, uninstall and borrow use RelayCommandWithRS with can-execute predicates; the
        /// remaining commands take only an action.
        /// </summary>
        private void LoadCommands()
        {
            OpenPackInfoCommand = new RelayCommand(OpenProductInfo);
            MenuItemSelectedCommand = new RelayCommand<DockableMenuItem>(OpenAppFeature);
            OpenSmartBrowserFreeCommand = new RelayCommand(OpenSmartBrowserFree);
            OpenAppCommand = new RelayCommand<ProductModel>(OpenAppPack);
            ToggleRevitRibbonCommand = new RelayCommand<AppModel>(ToggleVisibilityInRevitRibbon);
            OpenFeatureInfoCommand = new RelayCommand<AppModel>(OpenFeatureInfo);
            BackToAllAppsCommand = new RelayCommand(GoBackToAllApps);
            ReadDocumentationCommand = new RelayCommand(OpenDocumentationLink);
            WatchTutorialsCommand = new RelayCommand(OpenTutorialsLink);
            ManageAllLicensesCommand = new RelayCommand(GoToLicenseManagementWindow);
            CloseProductInfoCommand = new RelayCommand(CloseProductInfo);
            InstallProductCommand = new RelayCommandWithRS(InstallProduct, CanInstall);
            UninstallProductCommand = new RelayCommandWithRS(UninstallProduct, CanUninstall);
            DisplayExpandedProductInfoCommand = new RelayCommand<ProductModel>(DisplayExpandedProductInfo);
            BorrowLicenseCommand = new RelayCommandWithRS(BorrowLicense, CanBorrowLicense);
            CloseUpdateAvailableNotificationCommand = new RelayCommand(CloseUpdateAvailableNotification);
            OpenUpdatesViewCommand = new RelayCommand(OpenUpdatesView);
            ReleaseLicenseCommand = new RelayCommand(ReleaseLicense);
            CheckIfFreeToolCommand = new RelayCommand<AppModel>(CheckIfFreeTool);
            
        }

        /// <summary>
        /// Only publishes the request; whoever handles OpenViewEvent switches the view.
        /// </summary>
        private void OpenUpdatesView(object obj)
        {
            this._eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(UpdatesViewModel) });
        }

        /// <summary>
        /// Runs the same first-open check as the constructor, for one app and using the app's own
        /// name. When nothing matches, CurrentTemplate is left unchanged.
        /// </summary>
        private void CheckIfFreeTool(AppModel app)
        {
            if(_dockLoadingSettingsProvider != null)
            {
                var freeToolsSettings = _dockLoadingSettingsProvider.Load();
                if (app.IsFree())
                {
                    if ((app.Name == "Smart Browser Freelance" || app.Guid == "3B702C08-EC53-4BCF-B579-119BFDF44B93".ToLower()) && freeToolsSettings.SmartBrowserFreeOpenFirstTime)
                    {
                        _eventAggregator.GetEvent<StartFreeToolActivationEvent>().Publish(new StartFreeToolActivationEventArgs { PackName = app.Name, PackGuid = app.Guid });
                        CurrentTemplate = _activationViewModel;
                    }
                    else if ((app.Name == "Smart Select" || app.Guid == "48EC368C-C7DC-442E-A1C9-120FEC82114D".ToLower()) && freeToolsSettings.SmartSelectFreeOpenFirstTime)
                    {
                        _eventAggregator.GetEvent<StartFreeToolActivationEvent>().Publish(new StartFreeToolActivationEventArgs { PackName = app.Name, PackGuid = app.Guid });
                        CurrentTemplate = _activationViewModel;
                    }
                    else if ((app.Name == "Cut Opening Free" || app.Guid == "69DC798C-B518-4E35-8C8F-945A1C157E26".ToLower()) && freeToolsSettings.CutOpeningFreeOpenFirstTime)
                    {
                        _eventAggregator.GetEvent<StartFreeToolActivationEvent>().Publish(new StartFreeToolActivationEventArgs { PackName = app.Name, PackGuid = app.Guid });
                        CurrentTemplate = _activationViewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Borrowing is enabled only while InternetConnectionService reports a server connection.
        /// </summary>
        private bool CanBorrowLicense(object obj)
        {
            return InternetConnectionService.ServerConnectionAvailable();
        }

        private void OpenFeatureInfo(AppModel app)
        {
            HttpLinkLauncher.OpenLink(app.HelpUrl);
        }

        private bool CanUninstall(object obj)
        {
            return CurrentProduct.IsInstalled();
        }

        /// <summary>
        /// A group can be installed while any member is not installed; a single product while it is
        /// not installed.
        /// </summary>
        private bool CanInstall(object obj)
        {
            if (CurrentProduct.Type == ProductType.ProductGroup)
            {
                return CurrentProduct.Products.Any(a => !a.IsInstalled());
            }
            else
            {
                return !CurrentProduct.IsInstalled();
            }
        }

        private void CloseUpdateAvailableNotification(object obj)
        {
            this.UpdateAvailableVisible = false;
        }

        /// <summary>
        /// Enters borrowing mode and publishes the product. The mode ends through ReleaseLicense,
        /// CloseProductInfo or the close-borrowing event.
        /// </summary>
        private void BorrowLicense(object obj)
        {
            this.IsLicenseBorrowingMode = true;
            _eventAggregator.GetEvent<BorrowLicenseEvent>().Publish(new BorrowLicenseEventArgs { ProductToBorrow = CurrentProduct });
        }

        /// <summary>
        /// Publishes a release event with no payload, then re-reads borrowed status immediately.
        /// </summary>
        private void ReleaseLicense(object obj)
        {
            this.IsLicenseBorrowingMode = false;
            _eventAggregator.GetEvent<ReleaseLicenseEvent>().Publish();
            SetBorrowedStatus(this, null);
        }

        /// <summary>
        /// Used when there is a product group and we have to display one of the products. If we do not use this method the Current product
        /// does not remember that it was a product group.
        /// </summary>
        /// <param name="productToDisplay"></param>
        private void DisplayExpandedProductInfo(ProductModel productToDisplay)
        {
            // The group is saved before the swap, and the handler is moved from the old product to
            // the new one so only the displayed product refreshes borrowed status.
            ParentProduct = CurrentProduct;
            CurrentProduct.PropertyChanged -= SetBorrowedStatus;
            CurrentProduct = productToDisplay;
            CurrentProduct.PropertyChanged += SetBorrowedStatus;
            SetBorrowedStatus(this, null);
            ProductInfoVisible = true;
            // Example: group "G" with member "M" gives the header "G - M".
            this.ProductDisplayName = ParentProduct.Name + " - " + CurrentProduct.Name;
        }

        /// <summary>
        /// If the product is installed raise the event that will uninstall it.
        /// </summary>
        /// <param name="obj">Product to uninstall</param>
        private void UninstallProduct(object obj)
        {
            // A single product publishes itself; a group publishes only its installed members.
            if (CurrentProduct.IsInstalled())
            {
                if (CurrentProduct.Type == ProductType.Product)
                {
                    _eventAggregator.GetEvent<UninstallProductEvent>().Publish(new UninstallProductEventArgs { Product = this.CurrentProduct });
                }
                else if (CurrentProduct.Type == ProductType.ProductGroup)
                {
                    _eventAggregator.GetEvent<UninstallMultipleProductsEvent>().Publish(new UninstallMultipleProductsEventArgs { ProductsToUninstall = CurrentProduct.Products.Where(p => p.IsInstalled()).ToList() });
                }
            }
        }

        /// <summary>
        /// If the product is not installed and can be installed raise the event hat will install it.
        /// </summary>
        /// <param name="obj">Product to install</param>
        private void InstallProduct(object obj)
        {
            // && binds tighter than ||. The check passes for a product that is not installed and
            // is activated, or for any network-licensed product whatever its installed state.
            if (!CurrentProduct.IsInstalled() && CurrentProduct.IsActivated() || CurrentProduct.IsNetworkLicense())
            {
                if (CurrentProduct.Type == ProductType.ProductGroup)
                {
                    // Only activated members are sent. Exactly one goes through the single-product
                    // event without ProductGroup; any other count, including zero, goes through
                    // the multiple-products event.
                    var productsToBeInstalled = CurrentProduct.Products.Where(p => p.IsActivated()).ToList();
                    if (productsToBeInstalled.Count == 1)
                    {
                        this._eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs { ProductName = productsToBeInstalled[0].Name, ProductGuid = productsToBeInstalled[0].Guid});
                    }
                    else
                    {
                        _eventAggregator.GetEvent<DownloadAndInstallMultipleProductsEvent>().Publish(new DownloadAndInstallMultipleProductsEventArgs { ProductsToInstall = productsToBeInstalled });
                    }

                }
                else
                {
                    _eventAggregator.GetEvent<DownloadAndInstallSingleProductEvent>().Publish(new DownloadAndInstallSingleProductEventArgs { ProductGroup = this._productGroup, ProductName = CurrentProduct.Name, ProductGuid = CurrentProduct.Guid });
                }

            }

        }

        /// <summary>
        /// If we are in the installation window - change the view to the recently used products/open pack view.
        /// </summary>
        /// <param name="obj"></param>
        private void CloseProductInfo(object obj)
        {
            // Three paths follow: the licence-list return, restoring the parent group, or leaving
            // for the apps view. The first does not stop the others from running.
            ProductInfoVisible = false;
            if (OpenedFromLicenseList)
            {
                _activationViewModel.ManageLicenses();
                _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(ActivationViewModel) });
            }

            // In case when expanded product was chosen
            if (ParentProduct != null)
            {
                // Restores the group from an expanded member, moving the borrowed-status handler
                // back and keeping the panel open on the group.
                CurrentProduct.PropertyChanged -= SetBorrowedStatus;
                CurrentProduct = ParentProduct;
                CurrentProduct.PropertyChanged += SetBorrowedStatus;
                SetBorrowedStatus(this, null);
                ProductInfoVisible = true;
                ParentProduct = null;
                this.ProductDisplayName = CurrentProduct.Name;
            }
            else
            {
                // Refresh which product detail view model is used
                if (!CurrentProduct.IsInstalled())
                {
                    if (CurrentProduct.Type == ProductType.ProductGroup)
                    {
                        CurrentProduct.Features.Clear();
                    }
                    _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs
                    {
                        ViewModelType = typeof(AppsViewModel)
                    }); ;
                }
            }


            // Borrowing mode is cleared on every path.
            this.IsLicenseBorrowingMode = false;
        }

        private void GoToLicenseManagementWindow(object obj)
        {
            // Licences are refreshed through the activation model before its view is requested.
            _activationViewModel.ManageLicenses();
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(ActivationViewModel) });
        }

        private void OpenTutorialsLink(object obj)
        {
            HttpLinkLauncher.OpenLink(CurrentProduct.VideoUrl);
        }

        private void OpenDocumentationLink(object obj)
        {
            HttpLinkLauncher.OpenLink(CurrentProduct.HelpUrl);
        }

        /// <summary>
        /// Called when the back arrow from the main screen is clicked
        /// </summary>
        private void GoBackToAllApps(object obj)
        {
            // The null check lets this run without a product; a group's merged features are
            // emptied before leaving.
            if (CurrentProduct != null && CurrentProduct.Type == ProductType.ProductGroup)
            {
                CurrentProduct.Features.Clear();
            }
            _eventAggregator.GetEvent<GoBackToAllAppsEvent>().Publish();
        }

        private void ToggleVisibilityInRevitRibbon(AppModel app)
        {
            // One free tool, matched by short name or lowercased GUID, is excluded from toolbar
            // toggling; every other app goes to the toolbar controller.
            if (app.AppShortName != "Smart Browser Free" && app.Guid != "3B702C08-EC53-4BCF-B579-119BFDF44B93".ToLower())
            {
                _revitToolbarController.CreateOrHideToolbar(app);
            }
        }

        private void SetNotificationViewModel()
        {
            if (CurrentProduct.Type == ProductType.Product)
            {
                // The date defaults to ValidUntil; Maintenance status switches it to
                // MaintenanceValidUntil.
                DateTime time = CurrentProduct.ValidUntil;
                if (CurrentProduct.ActivationStatus == AppActivationStatus.Valid || CurrentProduct.LicenseType == LicenseType.Test || CurrentProduct.ActivationStatus == AppActivationStatus.Trial)
                {
                    time = CurrentProduct.ValidUntil;
                }
                else if(CurrentProduct.ActivationStatus == AppActivationStatus.Maintanance)
                {
                    time = CurrentProduct.MaintenanceValidUntil;
                }
                // Valid or Maintenance status gets a subscription-ending notification and Trial
                // gets a trial notification. Any other status leaves NotificationWindow unset,
                // even with a Test licence.
                if (CurrentProduct.ActivationStatus == AppActivationStatus.Valid || CurrentProduct.ActivationStatus == AppActivationStatus.Maintanance)
                {
                    NotificationWindow = new SubscriptionEndingNotificationViewModel(_eventAggregator, time, CurrentProduct.ActivationStatus, CurrentProduct.LicenseType, CurrentProduct.Name);
                }
                else if (CurrentProduct.ActivationStatus == AppActivationStatus.Trial)
                {
                    NotificationWindow = new TrialNotificationViewModel(_eventAggregator, CurrentProduct.ValidUntil, CurrentProduct.Name);
                }
            }
            else if (CurrentProduct.Type == ProductType.ProductGroup)
            {
                // A group always gets the group expiration notification built from its members;
                // product types other than product and group get none.
                NotificationWindow = new ProductGroupExpirationNotificationViewModel(_eventAggregator, CurrentProduct.Name, CurrentProduct.Products);
            }
        }

        /// <summary>
        /// Collects ValidUntil from features whose status equals the product's; e.g. a Trial
        /// product with Trial, Valid and Trial features yields two dates.
        /// </summary>
        private List<DateTime> GetFeatureValidityDates(ProductModel product)
        {
            var times = new List<DateTime>();
            AppActivationStatus status = product.ActivationStatus;
            foreach (var f in product.Features.Where(f => f.ActivationStatus == status))
            {
                times.Add(f.ValidUntil);
            }
            return times;
        }

        private void OpenAppFeature(DockableMenuItem menuItem)
        {
            if (menuItem != null)
            {
                // Loads the assembly from the item's path, resolves the named class and creates it
                // through its parameterless constructor.
                Type type = System.Reflection.Assembly.LoadFrom(menuItem.AssemblyPath).GetType(menuItem.ClassName);
                System.Object startInstance = Activator.CreateInstance(type);
                ISmartRevitAppWithResult startInstanceDockApi = null;
                IExternalCommand startInstanceRevitAPI = null;

                // The dock interface is tested first, so a type implementing both interfaces runs
                // through that path. A type implementing neither is created but never started.
                if (startInstance is ISmartRevitAppWithResult)
                {
                    startInstanceDockApi = (Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult)startInstance;
                }
                else if (startInstance is IExternalCommand)
                {
                    startInstanceRevitAPI = (IExternalCommand)startInstance;
                }
                try
                {
                    // Focuses the ribbon and then the Revit window before starting; failures here
                    // are ignored so the launch still proceeds.
                    ComponentManager.Ribbon.Focus();
                    _revitEventsController.GiveFocusToRevitWindow();
                }
                catch
                {}
                // This is crucial - otherwise we cannot Open Documentation and from the View perspective the button
                // will be stuck in its "hover" state
                try 
                { 
                        if (startInstanceDockApi != null)
                        {
                            try
                            {
                                // The start is handed to the events controller's external-event
                                // runner, with the controller's UiApp.
                                _revitEventsController.ExecuteWithExternalEvent(() =>
                                {
                                    startInstanceDockApi.Start(_revitEventsController.UiApp);
                                });
                            }
                            catch (Exception)
                            {
                            }

                        }
                        else if (startInstanceRevitAPI != null)
                        {
                            try
                            {

                                string tmpMessage = "";
                                // The parameterless constructor is looked up among non-public
                                // instance constructors and invoked. Application is then set to
                                // the controller's UiApp so the command receives the live UI
                                // application.
                                System.Reflection.ConstructorInfo ci = typeof(ExternalCommandData).GetConstructor(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
                                ExternalCommandData commandData = (ExternalCommandData)ci.Invoke(null);
                                commandData.Application = _revitEventsController.UiApp;
                                _revitEventsController.ExecuteWithExternalEvent(() =>
                                {
                                    // The message and an empty ElementSet satisfy the Execute
                                    // signature; the returned result and message are not read.
                                    startInstanceRevitAPI.Execute(commandData, ref tmpMessage, new ElementSet());
                                });
                            }
                            catch (Exception)
                            {

                            }


                        }
                    
                }
                catch (Exception)
                {

                }

            }
        }

        private void OpenAppPack(ProductModel product)
        {
            // Only root products that are installed and activated open. Each one is added to
            // recents and then requested as a new detail view.
            if (product.IsRootProduct && product.IsInstalled() && product.IsActivated())
            {
                SetCurrentProductIndex(product);
                _recentProductsViewModel.AddPackToRecentlyUsedPacks(product.Guid, product.Name);
                _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { Pack = product, ViewModelType = typeof(ProductDetailViewModel) });
            }
        }

        private void SetCurrentProductIndex(ProductModel pack)
        {
            int productIndex = RecentlyUsedProducts.IndexOf(pack);
        }

        #endregion

        private void ShowHelpAndSupportForProduct(ShowHelpForProductEventArgs args)
        {
            // Hides the info panel and shows help for the current product. The parent group is
            // passed along, and it is null unless a member is expanded.
            ProductInfoVisible = false;
            List<string> productNameList = args.ProductNameList;
            List<LicenseItemModel> activeLicenses = args.ActiveLicenses;
            CurrentTemplate = new HelpAndSupportViewModel(CurrentProduct, productNameList, _eventAggregator, activeLicenses, new EmailService(), _parentProduct);
        }

        private void OpenSmartBrowserFree(object obj)
        {
            // Publishes a payload-free request; the handler of OpenSmartBrowserFreeEvent does the
            // opening.
            _eventAggregator.GetEvent<OpenSmartBrowserFreeEvent>().Publish();
        }
    }
}
