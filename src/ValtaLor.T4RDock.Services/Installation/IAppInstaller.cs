/*
 * Contract for installing products or product updates, one at a time or as a collection; every
 * method returns the list of app models that result.
 */
using ValtaLor.T4RDock.Models;
using System.Collections.Generic;

namespace ValtaLor.T4RDock.Services.Installation
{
    public interface IAppInstaller
    {
        List<AppModel> InstallProduct(ProductModel pack);

        List<AppModel> InstallMultipleProducts(IEnumerable<ProductModel> products);

        List<AppModel> InstallProductUpdate(ProductModel pack);

        List<AppModel> InstallMultipleProductUpdates(IEnumerable<ProductModel> products);
    }
}
