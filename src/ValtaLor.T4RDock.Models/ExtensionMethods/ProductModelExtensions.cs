/*
 * Queries a two-level product catalog, in which a product or group holds Features (apps) and child
 * Products with their own Features. It flattens apps, turns license feature names into apps and
 * matching products, and finds the products or groups that contain a given app or product.
 * GetSingleApps does the flattening and feeds the license matching in GetProductsByAppShortNames,
 * which first resolves names through GetAppsByAppShortNames. The methods that walk the catalog
 * catch any exception and return what they have collected so far, usually an empty list, so bad
 * input shows up as a missing result. App lists come back de-duplicated by Guid.
 */
using ValtaLor.T4RDock.Models.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaLor.T4RDock.Models.ExtensionMethods
{
    public static class ProductModelExtensions
    {
        // SINGLE APPS

        #region SINGLE APPS
        /// <summary>
        /// Gets single apps from product
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static List<AppModel> GetSingleApps(this ProductModel product)
        {
            // Wraps the product in a one-item list, so the list overload does the walking, the
            // catch and the de-duplication.
            return new List<ProductModel> { product }.GetSingleApps();
        }

        /// <summary>
        /// Gets single apps from product list
        /// </summary>
        /// <param name="products"></param>
        /// <returns></returns>
        public static List<AppModel> GetSingleApps(this IEnumerable<ProductModel> products)
        {
            var apps = new List<AppModel>();
            try
            {
                // A null sequence throws here and is swallowed, so the result is an empty list.
                if (products.Any())
                {
                    foreach (var productModel in products)
                    {
                        // APPS FROM FEATURE LIST
                        if (productModel.Features?.Count > 0)
                            apps.AddRange(productModel.Features);

                        // APPS FROM CHILD PRODUCT LIST
                        if (productModel.Products?.Count > 0)
                        {
                            // Only the Features of direct children are read, and anything nested
                            // deeper is not collected.
                            foreach (var product in productModel.Products)
                            {
                                if (product.Features?.Count > 0)
                                    apps.AddRange(product.Features);
                            }
                        }
                    }
                }
            }
            catch { }

            // Distinct keeps the first app seen for each Guid, in order. Example: a group whose
            // child A holds X and Y and whose child B holds Y and Z returns X, Y, Z.
            return apps.Distinct(new AppModelEqualityComparer()).ToList();
        }
        #endregion SINGLE APPS

        #region PRODUCTS

        /// <summary>
        /// Gets apps from list of license features
        /// </summary>
        /// <param name="products"></param>
        /// <param name="licenseFeatures"></param>
        /// <returns></returns>
        public static List<AppModel> GetAppsByAppShortNames(this IEnumerable<ProductModel> products, IEnumerable<string> licenseFeatures)
        {
            var apps = new List<AppModel>();
            try
            {
                if (products.Any())
                {
                    // Each license name is lower-cased and matched against AppShortNameInternal of
                    // the apps in every product's Features and in its direct children's Features.
                    // A name that matches nothing adds nothing, and one name may match apps in
                    // several products.
                    foreach (var licenseFeature in licenseFeatures)
                    {
                        foreach (var p in products)
                        {
                            if (p.Features?.Count > 0)
                                apps.AddRange(p.Features.FindAll(f => f.AppShortNameInternal == licenseFeature.ToLower()));

                            if (p.Products?.Count > 0)
                            {
                                foreach (var productModel in p.Products)
                                {
                                    if (productModel.Features?.Count > 0)
                                        apps.AddRange(productModel.Features.FindAll(f => f.AppShortNameInternal == licenseFeature.ToLower()));
                                }
                            }
                        }
                    }
                }

            }
            catch { }

            return apps.Distinct(new AppModelEqualityComparer()).ToList();
        }

        /// <summary>
        /// Gets products from features without apps from pack
        /// </summary>
        /// <param name="products"></param>
        /// <param name="features"></param>
        /// <param name="includeNotFoundApps"></param>
        /// <returns></returns>
        public static List<ProductModel> GetProductsByAppShortNames(this IEnumerable<ProductModel> products, IEnumerable<string> features, bool includeNotFoundApps)
        {
            var ps = new List<ProductModel>();
            try
            {
                // License names are resolved first to distinct apps; every product-matching stage
                // below compares against this list, and the product matching runs only when at
                // least one name resolved.
                var apps = products?.GetAppsByAppShortNames(features);
                if (apps?.Count > 0 && products != null && products.Any())
                {
                    if (products != null)
                    {
                        // LICENSE PRODUCT GROUPS => Group with All from license
                        foreach (var p in products.Where(p => p.IsRootProduct))
                        {
                            // Stage one checks root products: their flattened apps minus Free and
                            // ThirdPartyActivation ones must equal the licensed apps exactly.
                            // Example: with licensed A, B, C, a root holding A, B, C plus a free F
                            // has paid apps A, B, C, so the count is 3 against 3, all are
                            // licensed, and the root is added; with licensed A, B only, the count
                            // fails.
                            var singleApps = new List<ProductModel> { p }.GetSingleApps();
                            var paidApps = singleApps.FindAll(f => f.AppCommerceType != AppCommercialType.Free && f.AppCommerceType != AppCommercialType.ThirdPartyActivation);

                            var rootLen = paidApps?.Count;
                            // The count includes every resolved app, free ones too, so if the
                            // license names also resolve to a free app, the counts differ and no
                            // root matches.
                            var len = apps.Count();
                            // Root product app count is equal to apps count
                            if (rootLen == len)
                            {
                                if (paidApps.All(f => apps.Any(app => app.Guid == f.Guid)))
                                    ps.Add(p);
                            }
                        }

                        // Stage two runs only if no root matched. Non-root entries of type Product
                        // are tested the same way but on their own Features only, and several
                        // products can match.
                        if (ps.Count == 0)
                        {
                            // LICENSE PRODUCTS => Nested product group with all from license
                            foreach (var p in products.Where(p => !p.IsRootProduct && p.Type == ProductType.Product))
                            {
                                if (p.Features?.Count > 0)
                                {
                                    var paidApps = p.Features.FindAll(f => f.AppCommerceType != AppCommercialType.Free && f.AppCommerceType != AppCommercialType.ThirdPartyActivation);

                                    var rootLen = paidApps?.Count;
                                    var len = apps.Count;
                                    // Root product app count is equal to apps count
                                    if (rootLen == len)
                                    {
                                        if (paidApps.All(f => apps.Any(l => l.Guid == f.Guid)))
                                            ps.Add(p);
                                    }
                                }
                            }

                            // LICENSE PRODUCTS => Simple products child of product group with all from license
                            if (ps.Count == 0)
                            {
                                // Stage three runs when stage two also found nothing and drops the
                                // count check. A non-root Product matches when all its paid
                                // features are licensed, even if the license covers more. Example:
                                // with licensed A, B, C, a product with paid A and B is added, and
                                // one with no paid features is skipped.
                                foreach (var p in products.Where(p => !p.IsRootProduct && p.Type == ProductType.Product))
                                {
                                    if (p.Features?.Count > 0)
                                    {
                                        var paidApps = p.Features.FindAll(f => f.AppCommerceType != AppCommercialType.Free && f.AppCommerceType != AppCommercialType.ThirdPartyActivation);
                                        if (paidApps?.Count > 0)
                                        {
                                            if (paidApps.All(f => apps.Any(l => l.Guid == f.Guid)))
                                                ps.Add(p);
                                        }
                                    }                                 
                                }
                            }
                        }
                    }
                }

                // -- TRIAL FEATURES WITHOUT PRODUCTS
                if (includeNotFoundApps)
                {
                    // TRIAL FEATURES
                    var trialFeatures = features.ToList().FindAll(f => !apps.Any(a => a.AppShortNameInternal == f.ToLower()));
                    // Each license name that resolved to no app, compared lower-cased, becomes a
                    // bare LicenseOnly placeholder carrying only that name. Placeholders are added
                    // after any matched products, whether or not products were found. Example:
                    // names a and x where only a resolves add one placeholder named x.
                    if (trialFeatures?.Count > 0)
                    {
                        foreach (var trialFeature in trialFeatures)
                        {
                            var product = new ProductModel();
                            product.Name = trialFeature;
                            product.Type = ProductType.LicenseOnly;
                            ps.Add(product);
                        }
                    }
                }
            }
            catch { }

            return ps;
        }

        /// <summary>
        /// Gest products with appmodel
        /// </summary>
        /// <param name="products"></param>
        /// <param name="app"></param>
        /// <returns></returns>
        public static List<ProductModel> GetProductGroupsByAppModel(this IEnumerable<ProductModel> products, AppModel app)
        {
            var ps = new List<ProductModel>();
            try
            {
                // Returns each ProductGroup with a direct child whose Features contain the app,
                // comparing Guids case-insensitively; the group's own Features and deeper levels
                // are not searched.
                if (products.Any())
                {
                    // GROUP
                    return products.ToList().FindAll(x =>
                        x.Type == ProductType.ProductGroup &&
                        x.Products != null && x.Products.Any(p => p.Features != null && p.Features.Any(f => f.Guid.ToLower() == app.Guid.ToLower())));
                }
            }
            catch { }

            return ps;
        }

        /// <summary>
        /// Gets products with appmodel
        /// </summary>
        /// <param name="product"></param>
        /// <param name="app"></param>
        /// <returns></returns>
        public static List<ProductModel> GetProductsByAppModel(this ProductModel product, AppModel app)
        {
            try
            {
                // A group defers to the list overload on its children, which keeps only children
                // of type Product holding the app; a group without a child list yields an empty
                // list.
                if (product.Type == ProductType.ProductGroup)
                    return product.Products?.GetProductsByAppModel(app) ?? new List<ProductModel>();
                else
                {
                    var ps = new List<ProductModel>();
                    // Any other type returns itself when its own Features hold the app, matched by
                    // case-insensitive Guid; a null Features throws and ends in the empty list
                    // below.
                    if (product.Features.Any(x => 
                    x.Guid.ToLower() == app.Guid.ToLower()))
                        ps.Add(product);


                    return ps;
                }
            }
            catch { }

            return new List<ProductModel>();
        }

        /// <summary>
        /// Gets list of products with specified app from tool
        /// </summary>
        /// <param name="products"></param>
        /// <param name="app"></param>
        /// <returns></returns>
        public static List<ProductModel> GetProductsByAppModel(this IEnumerable<ProductModel> products, AppModel app)
        {
            var ps = new List<ProductModel>();
            try
            {
                // Keeps only entries of type Product, matched on their own Features by
                // case-insensitive Guid; groups and their children are not searched.
                if (products.Any())
                {
                    // PRODUCT
                    return products.ToList().FindAll(x =>
                        x.Type == ProductType.Product && x.Features != null &&
                        x.Features.Any(f => f.Guid.ToLower() == app.Guid.ToLower()));
                }
            }
            catch { }

            return ps;
        }

        /// <summary>
        /// Gets product groups that contain the product
        /// </summary>
        /// <param name="products"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public static List<ProductModel> GetProductGroupsByProduct(this IEnumerable<ProductModel> products, ProductModel product)
        {
            var ps = new List<ProductModel>();
            try
            {
                if (products.Any())
                {
                    var productGroups = products.ToList().FindAll(x => x.Type == ProductType.ProductGroup);
                    if (productGroups?.Count > 0)
                    {
                        // A group qualifies when any direct child matches the product by
                        // lower-cased Guid or by lower-cased Name. A same-named child with another
                        // Guid therefore counts too, and two null Guids or two null Names compare
                        // equal.
                        ps = productGroups.FindAll(pg => pg.Products != null && pg.Products.Any(p => p.Guid?.ToLower() == product.Guid?.ToLower() || p.Name?.ToLower() == product.Name?.ToLower()));
                    }
                }
            }
            catch { }

            return ps;
        }
        #endregion //PRODUCTS
    }
}
