/*
 * Keeps the client's licences for the store's products: it reads them from SpAgent.Product,
 * fetches their maintenance dates from a web service, and stamps each product, sub-product and app
 * with an activation status, licence type and expiry date. Commands from the view activate a key,
 * deactivate every licence, remove one, or send a trial request, and each of these ends in
 * Refresh, which reloads the licences and applies them to Products again. Events published
 * elsewhere start a free tool's registration or borrow and release a network licence through the
 * saved distributor address. StartTrial must run before SendTrialRequest, because the request uses
 * the pack name, GUID and trial type that StartTrial stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Sp.Agent;
using ValtaLor.T4RDock.Activation.ActivationControllers;
using ValtaLor.T4RDock.Activation.NLM;
using ValtaLor.T4RDock.Activation.Services;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.BaseClasses;
using ValtaLor.T4RDock.Models.ExtensionMethods;
using ValtaLor.T4RDock.Mui;
using ValtaLor.T4RDock.Repositories;
using ValtaLor.T4RDock.Services.WebServices;

namespace ValtaLor.T4RDock.Activation
{
    /// <summary>
    /// The licences of the client: activation, trials, free tool registration, network licences
    /// </summary>
    public class ActivationViewModel : ModelBase, IActivationViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRepository<DockLoadingSettings> _dockLoadingSettingsRepo;
        private readonly IRepository<ClientInfoProvider> _clientInfoRepo;
        /// <summary>
        /// Filled by Load and matched to a licence by its activation key in SetAppActivationStatus;
        /// never null, because Load falls back to an empty list.
        /// </summary>
        private List<MaintenanceLicenseModel> _maintenanceDates = new List<MaintenanceLicenseModel>();
        private List<LicenseItemModel> _activeLicenses = new List<LicenseItemModel>();
        private List<string> _messages = new List<string>();
        /// <summary>
        /// These three are set by StartTrial and read by SendTrialRequest.
        /// </summary>
        private string _trialPackName;
        private string _trialPackGuid;
        private TrialType _trialType;

        public ActivationViewModel(IEventAggregator eventAggregator, IRepository<DockLoadingSettings> dockLoadingSettingsRepo, IRepository<ClientInfoProvider> clientInfoRepo)
        {
            _eventAggregator = eventAggregator;
            _dockLoadingSettingsRepo = dockLoadingSettingsRepo;
            _clientInfoRepo = clientInfoRepo;

            // The finished activation's messages replace Messages; ActivateAppsAsync catches its
            // own exceptions, so none escape the command.
            ActivateCommand = new RelayCommand(async o => Messages = await ActivateAppsAsync());
            DeactivateCommand = new RelayCommand(o => Messages = Deactivate());
            // A parameter that is not a string becomes null and is passed on as the key.
            RemoveLicenseCommand = new RelayCommand(o => RemoveLicense(o as string));
            SendTrialRequestCommand = new RelayCommand(async o => await SendTrialRequest());
            RefreshCommand = new RelayCommand(Refresh);

            _eventAggregator.GetEvent<StartFreeToolActivationEvent>().Subscribe(StartFreeToolRegistration);
            // Borrowing sends the product's name, or null when the event carries no product, to
            // the distributor address.
            _eventAggregator.GetEvent<BorrowLicenseEvent>().Subscribe(e => UseNetworkLicenseServer(d => SpAgent.Product.Borrow(d, e.ProductToBorrow?.Name)));
            // Releasing needs no product; only the distributor address is passed.
            _eventAggregator.GetEvent<ReleaseLicenseEvent>().Subscribe(() => UseNetworkLicenseServer(d => SpAgent.Product.Release(d)));
        }

        public System.Windows.Threading.Dispatcher ParentDispatcher { get; set; }

        /// <summary>
        /// The store's products whose licences this view model keeps
        /// </summary>
        public List<ProductModel> Products { get; set; } = new List<ProductModel>();

        /// <summary>
        /// Its constructor reads the saved distributor address when this view model is built.
        /// </summary>
        public NLMViewModel NetworkLicenseServer { get; } = new NLMViewModel();

        public string ActivationKey { get; set; }

        public string TrialPackName
        {
            get => _trialPackName;
            set { _trialPackName = value; OnPropertyChanged("TrialPackName"); }
        }

        public List<string> Messages
        {
            get => _messages;
            set { _messages = value; OnPropertyChanged("Messages"); }
        }

        public List<LicenseItemModel> ActiveLicenses
        {
            get => _activeLicenses;
            set { _activeLicenses = value; OnPropertyChanged("ActiveLicenses"); }
        }

        public bool ForLicenseManagementOnly { get; set; }

        public ICommand ActivateCommand { get; }
        public ICommand DeactivateCommand { get; }
        public ICommand RemoveLicenseCommand { get; }
        public ICommand SendTrialRequestCommand { get; }
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Gives the product, its products and its apps the status of the licence the client holds for it
        /// </summary>
        public void SetAppActivationStatus(ProductModel product)
        {
            // Only the first licence whose product name matches counts. Children are handled
            // first, each with its own lookup by name, so a child with no licence of its own does
            // not inherit this product's licence.
            var license = _activeLicenses.FirstOrDefault(l => l.ProductName == product.Name);
            foreach (var child in product.Products)
            {
                SetAppActivationStatus(child);
            }
            foreach (var app in product.Features)
            {
                // Free apps always show Free, yet they still get the type and date of the
                // product's licence, or NoLicense and DateTime.MinValue when there is none.
                app.ActivationStatus = app.IsFree() ? AppActivationStatus.Free : GetStatus(license);
                app.LicenseType = license?.LicenseType ?? LicenseType.NoLicense;
                app.ValidUntil = license?.ValidUntil ?? DateTime.MinValue;
            }
            product.ActivationStatus = product.IsFree() ? AppActivationStatus.Free : GetStatus(license);
            product.LicenseType = license?.LicenseType ?? LicenseType.NoLicense;
            product.ValidUntil = license?.ValidUntil ?? DateTime.MinValue;
            // The maintenance date comes from the entry whose code equals the licence key; with no
            // licence or no match it is DateTime.MinValue.
            product.MaintenanceValidUntil = _maintenanceDates.FirstOrDefault(m => license != null && m.Code == license.ActivationKey)?.MaintenanceValidUntil ?? DateTime.MinValue;
        }

        /// <summary>
        /// The checks run in order, so an expired trial reports Expired rather than Trial. For
        /// example, a trial valid until yesterday gives Expired, a trial valid until next month
        /// gives Trial, and a valid non-trial subscription gives Subscription.
        /// </summary>
        private static AppActivationStatus GetStatus(LicenseItemModel license)
        {
            if (license == null)
                return AppActivationStatus.NonActivated;
            if (license.ValidUntil < DateTime.Now)
                return AppActivationStatus.Expired;
            if (license.IsTrial)
                return AppActivationStatus.Trial;
            return license.IsSubscription ? AppActivationStatus.Subscription : AppActivationStatus.PerpetualLicense;
        }

        public async Task<List<string>> ActivateAppsAsync()
        {
            var messages = new List<string>();
            try
            {
                // A null key stays null and is passed to Activate as it is; the success message
                // shows the trimmed key.
                var key = ActivationKey?.Trim();
                // Refresh runs only when Activate returns without throwing. An exception from
                // activation or from Refresh becomes the only message.
                await Task.Run(() => SpAgent.Product.Activate(key));
                messages.Add(string.Format(MuiHelper.TranslateText("messageLicenseActivated", "The licence {0} is activated."), key));
                Refresh(null);
            }
            catch (Exception ex)
            {
                messages.Add(ex.Message);
            }
            return messages;
        }

        public List<string> Deactivate()
        {
            var messages = new List<string>();
            // Each licence is tried on its own, so one failure adds its message and the loop goes
            // on; Refresh runs once, after all of them.
            foreach (var license in GetAllActiveLicenses())
            {
                try
                {
                    SpAgent.Product.Deactivate(license.ActivationKey);
                    messages.Add(string.Format(MuiHelper.TranslateText("messageLicenseDeactivated", "The licence {0} is deactivated."), license.ActivationKey));
                }
                catch (Exception ex)
                {
                    messages.Add(ex.Message);
                }
            }
            Refresh(null);
            return messages;
        }

        public bool RemoveLicense(string licenseKey)
        {
            // Refresh runs whether or not a licence was removed.
            var removed = SpAgent.Product.RemoveLicense(licenseKey);
            Refresh(null);
            return removed;
        }

        /// <summary>
        /// Registers the free tool's use with the store, once
        /// </summary>
        public void StartFreeToolRegistration(StartFreeToolActivationEventArgs freePackId)
        {
            try
            {
                // When no product in Products has the event's GUID, a new ProductModel is built
                // from the event's name. It holds at most one single app with that GUID, and may
                // hold none.
                var pack = Products.FirstOrDefault(p => p.Guid == freePackId.PackGuid) ?? new ProductModel
                {
                    Name = freePackId.PackName,
                    Features = Products.GetSingleApps().Where(a => a.Guid == freePackId.PackGuid).Take(1).ToList()
                };
                new FreeToolActivationController().ExecuteFreeToolActivation(pack, _clientInfoRepo.Load().ClientInfo);

                // The first-time flags are cleared only after the store call returns. If anything
                // throws, the settings are not saved and the exception's message becomes Messages.
                var settings = _dockLoadingSettingsRepo.Load();
                if (IsFreeTool(freePackId, "Smart Browser Freelance", "3B702C08-EC53-4BCF-B579-119BFDF44B93"))
                    settings.SmartBrowserFreeOpenFirstTime = false;
                if (IsFreeTool(freePackId, "Smart Select", "48EC368C-C7DC-442E-A1C9-120FEC82114D"))
                    settings.SmartSelectFreeOpenFirstTime = false;
                if (IsFreeTool(freePackId, "Cut Opening Free", "69DC798C-B518-4E35-8C8F-945A1C157E26"))
                    settings.CutOpeningFreeOpenFirstTime = false;
                _dockLoadingSettingsRepo.Save(settings);
                Messages = new List<string> { string.Format(MuiHelper.TranslateText("messageFreeToolRegistered", "{0} is registered."), freePackId.PackName) };
            }
            catch (Exception ex)
            {
                Messages = new List<string> { ex.Message };
            }
        }

        /// <summary>
        /// Matches by exact name, or by GUID against the lowercase form of the given GUID. For
        /// example, a PackGuid written in upper case matches only through its name.
        /// </summary>
        private static bool IsFreeTool(StartFreeToolActivationEventArgs freePackId, string name, string guid)
        {
            return freePackId.PackName == name || freePackId.PackGuid == guid.ToLower();
        }

        /// <summary>
        /// Only stores the pack; nothing is sent until SendTrialRequest.
        /// </summary>
        public void StartTrial(string packForTrialName, string packForTrialGuid, TrialType trialType)
        {
            TrialPackName = packForTrialName;
            _trialPackGuid = packForTrialGuid;
            _trialType = trialType;
        }

        /// <summary>
        /// Asks the licence server for a trial of the pack given to StartTrial
        /// </summary>
        /// <returns>true when the trial was granted</returns>
        public async Task<bool> SendTrialRequest()
        {
            try
            {
                // The request is built from a trial licence item named after TrialPackName, mapped
                // together with the stored client information.
                var request = new LicenseMapper(_clientInfoRepo).Map(new LicenseItemModel { ProductName = TrialPackName, IsTrial = true });
                var answer = await Task.Run(() => new WebRequestService().SendTrialRequest(request, _trialPackGuid, _trialType));
                // Shows the answer's error when it has one, otherwise its message; a null answer
                // leaves a single null entry.
                Messages = new List<string> { answer?.error ?? answer?.message };
                // Only success == 1 counts as granted; any other value, or no answer, returns
                // false without a refresh.
                if (answer?.success == 1)
                {
                    Refresh(null);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Messages = new List<string> { ex.Message };
            }
            return false;
        }

        public void ManageLicenses()
        {
            // Load only reads the licences and dates; unlike Refresh, it does not stamp them onto
            // Products.
            ForLicenseManagementOnly = true;
            Load();
        }

        public List<LicenseItemModel> GetAllActiveLicenses()
        {
            // LicenseType follows IsNetwork alone: a network licence maps to NetworkLicense and
            // every other licence to StandaloneLicense.
            return SpAgent.Product.Licenses.Select(l => new LicenseItemModel
            {
                ActivationKey = l.ActivationKey,
                ProductName = l.ProductName,
                ValidUntil = l.ValidUntil,
                IsTrial = l.IsTrial,
                IsSubscription = l.IsSubscription,
                IsNetworkLicence = l.IsNetwork,
                LicenseType = l.IsNetwork ? LicenseType.NetworkLicense : LicenseType.StandaloneLicense
            }).ToList();
        }

        public void Refresh(object obj)
        {
            Load();
            // Load must run first, because SetAppActivationStatus reads the licences and
            // maintenance dates it sets.
            Products.ForEach(SetAppActivationStatus);
        }

        public List<LicenseListItemModel> GetNetworkLicenses()
        {
            var distributor = DistributorConfigurationRepository.Load();
            // Without a saved distributor address no server is asked, and the list is empty.
            if (string.IsNullOrEmpty(distributor))
                return new List<LicenseListItemModel>();
            // ProductFull is null when a server licence's name matches no product; BorrowedUntil
            // stays empty unless the licence is borrowed.
            return SpAgent.Product.GetNetworkLicenses(new Uri(distributor)).Select(l => new LicenseListItemModel
            {
                ProductName = l.ProductName,
                ProductFull = Products.FirstOrDefault(p => p.Name == l.ProductName),
                IsBorrowed = l.IsBorrowed,
                BorrowedUntil = l.IsBorrowed ? l.BorrowedUntil.ToShortDateString() : ""
            }).ToList();
        }

        /// <summary>
        /// Reads the licences and their maintenance dates
        /// </summary>
        public void Load()
        {
            ActiveLicenses = GetAllActiveLicenses();
            var codes = ActiveLicenses.Select(l => l.ActivationKey).ToList();
            // The web service is called only when there are keys; a null answer leaves an empty
            // list, as having no keys does.
            _maintenanceDates = (codes.Count > 0 ? new LicenseMaintenanceDatesWebRequestService().GetMaintenanceDates(codes) : null) ?? new List<MaintenanceLicenseModel>();
        }

        private void UseNetworkLicenseServer(Action<Uri> request)
        {
            try
            {
                var distributor = DistributorConfigurationRepository.Load();
                // An empty address reaches the request as null.
                request(string.IsNullOrEmpty(distributor) ? null : new Uri(distributor));
                Refresh(null);
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs { Message = ex.Message });
            }
            // Published after success and after failure alike, so the borrowing view closes either
            // way.
            _eventAggregator.GetEvent<CloseLicenseBorrowingEvent>().Publish();
        }
    }
}
