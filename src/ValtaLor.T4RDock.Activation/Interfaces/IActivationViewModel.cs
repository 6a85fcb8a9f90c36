/*
 * Defines the contract for an activation view model that raises property change notifications. It
 * covers activating and deactivating apps, free tool registration and trials, and removing,
 * listing and managing licenses. It also covers loading and refreshing the model. App activation
 * and trial requests are asynchronous, while the remaining operations run synchronously.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.BaseClasses;

namespace ValtaLor.T4RDock.Activation
{
    public interface IActivationViewModel : IViewModel, INotifyPropertyChanged
    {
        void SetAppActivationStatus(ProductModel product);
        Task<List<string>> ActivateAppsAsync();
        List<string> Deactivate();
        void StartFreeToolRegistration(StartFreeToolActivationEventArgs freePackId);
        void StartTrial(string packForTrialName, string packForTrialGuid, TrialType trialType);
        Task<bool> SendTrialRequest();
        bool RemoveLicense(string licenseKey);

        void ManageLicenses();
        List<LicenseItemModel> GetAllActiveLicenses();
        void Refresh(object obj);
        List<LicenseListItemModel> GetNetworkLicenses();

        bool ForLicenseManagementOnly { get; set; }

        void Load();
    }
}
