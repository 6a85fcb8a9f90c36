/*
 * Contract for downloading one product or a list of products asynchronously; each call yields the
 * list of app models that result.
 */
using ValtaLor.T4RDock.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaLor.T4RDock.Services.Installation
{
    public interface IAppDownloader
    {
        Task<List<AppModel>> DownloadSingleProduct(ProductModel product);
        Task<List<AppModel>> DownloadMultipleProducts(List<ProductModel> pack);
    }
}
