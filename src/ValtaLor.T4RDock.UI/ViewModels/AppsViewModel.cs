/*
 * Shows the root products of the catalogue and opens one in the product view by publishing
 * OpenViewEvent, which MainViewModel handles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.BaseClasses;

namespace ValtaLor.T4RDock.UI.ViewModels
{
    /// <summary>
    /// All the store's products
    /// </summary>
    public class AppsViewModel : ModelBase
    {
        public AppsViewModel(IEventAggregator eventAggregator, IEnumerable<ProductModel> products)
        {
            // Non-root products are left out, and the list is a copy, so later catalogue changes
            // do not reach it.
            Products = products.Where(p => p.IsRootProduct).ToList();
            OpenProductCommand = new RelayCommand<ProductModel>(p => eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { Pack = p, ViewModelType = typeof(ProductDetailViewModel) }));
        }

        public List<ProductModel> Products { get; }

        public ICommand OpenProductCommand { get; }
    }
}
