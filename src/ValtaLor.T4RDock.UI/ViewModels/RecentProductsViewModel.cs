using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Repositories;

namespace ValtaLor.T4RDock.UI.ViewModels
{
    /// <summary>
    /// The packs used recently, most recent first
    /// </summary>
    public class RecentProductsViewModel
    {
        private readonly IRepository<RecentlyUsedAppsOrderProvider> _recentlyUsedAppsOrderRepo;
        private List<ProductModel> _products = new List<ProductModel>();

        public RecentProductsViewModel(IRepository<RecentlyUsedAppsOrderProvider> recentlyUsedAppsOrderRepo)
        {
            _recentlyUsedAppsOrderRepo = recentlyUsedAppsOrderRepo;
        }

        public ObservableCollection<ProductModel> RecentlyUsedPacks { get; } = new ObservableCollection<ProductModel>();

        /// <summary>
        /// Lists the recorded packs that the store offers
        /// </summary>
        public void Load(List<ProductModel> products)
        {
            _products = products;
            RecentlyUsedPacks.Clear();
            foreach (var guid in _recentlyUsedAppsOrderRepo.Load().PackGuids)
            {
                var pack = products.Find(p => p.Guid == guid);
                if (pack != null)
                    RecentlyUsedPacks.Add(pack);
            }
        }

        public void AddPackToRecentlyUsedPacks(string guid, string name)
        {
            var pack = _products.Find(p => p.Guid == guid) ?? new ProductModel { Guid = guid, Name = name };
            var recorded = RecentlyUsedPacks.FirstOrDefault(p => p.Guid == guid);
            if (recorded != null)
                RecentlyUsedPacks.Remove(recorded);
            RecentlyUsedPacks.Insert(0, pack);
            _recentlyUsedAppsOrderRepo.Save(new RecentlyUsedAppsOrderProvider { PackGuids = RecentlyUsedPacks.Select(p => p.Guid).ToList() });
        }
    }
}
