/*
 * Prunes a product list in place by removing products whose apps are all covered by another
 * product that remains in the list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValtaLor.T4RDock.Models.ExtensionMethods
{
    public class ProductCombinationUtils
    {
        public static void RemoveDuplicateProducts(List<ProductModel> products)
        {
            var duplicateProducts = new List<ProductModel>();
            foreach (var product in products)
            {
                // A product is redundant when a different product that is not yet marked holds all
                // of its single apps; a product with no apps counts as covered by any such
                // product.
                if (products.FindAll(p => p.Guid != product.Guid && !duplicateProducts.Contains(p))
                    .Any(p => product.GetSingleApps().All(a => p.GetSingleApps().Any(app => app.Guid == a.Guid))))
                {
                    duplicateProducts.Add(product);
                }
            }
            products.RemoveAll(p => duplicateProducts.Any(t => t.Guid == p.Guid || t.Name == p.Name));
        }
    }
}
