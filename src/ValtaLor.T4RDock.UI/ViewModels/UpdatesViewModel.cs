using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using ValtaLor.MsiAppInstaller;
using ValtaLor.MsiAppInstaller.Models;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.BaseClasses;
using ValtaLor.T4RDock.Services.Installation;

namespace ValtaLor.T4RDock.UI.ViewModels
{
    /// <summary>
    /// The installed products the store has a newer version of
    /// </summary>
    public class UpdatesViewModel : ModelBase
    {
        private readonly IAppInstaller _appInstaller;

        public UpdatesViewModel(MainViewModel mainViewModel, IAppInstaller appInstaller)
        {
            _appInstaller = appInstaller;
            ProductsToUpdate = mainViewModel.Products.Where(p => p.Type == ProductType.Product && p.IsInstalled() && p.NeedsUpdate()).ToList();
            UpdateCommand = new RelayCommand(async o => await mainViewModel.DownloadAndInstall(ProductsToUpdate, InstallUpdates), o => ProductsToUpdate.Count > 0);
        }

        public List<ProductModel> ProductsToUpdate { get; }

        public ICommand UpdateCommand { get; }

        private List<AppModel> InstallUpdates()
        {
            var updatedApps = ProductsToUpdate.Count == 1 ? _appInstaller.InstallProductUpdate(ProductsToUpdate[0]) : _appInstaller.InstallMultipleProductUpdates(ProductsToUpdate);
            foreach (var app in updatedApps ?? new List<AppModel>())
            {
                UninstallService.GetOlderVersionFoldersAndRemove(AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion, app.Name, Path.GetFileName(app.InstallPathFinal), null);
            }
            return updatedApps;
        }
    }
}
