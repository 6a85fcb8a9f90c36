/*
 * Unit tests of the product model's extension methods and ProductCombinationUtils on a hand-built
 * catalogue, with no fixture or store. Suite is a root group of First (a1, a2 and a free app) and
 * Second (a3); Other (a4) stands alone. The catalogue lists the group and all three products side
 * by side, as flat entries.
 */
using System.Collections.Generic;
using System.Linq;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.ExtensionMethods;
using Xunit;

namespace ValtaLor.T4RDock.Tests
{
    public class ModelRulesTests
    {
        /// <summary>
        /// App("a1") gives Guid "a1-guid" and AppShortName "A1"; the tests pass "a1" and "A2", so
        /// lookups must ignore case.
        /// </summary>
        private static AppModel App(string shortName, AppCommercialType type = AppCommercialType.Commercial) =>
            new AppModel { Guid = shortName + "-guid", AppShortName = shortName.ToUpper(), AppCommerceType = type };

        private static ProductModel Product(string name, params AppModel[] apps) =>
            new ProductModel { Guid = name + "-guid", Name = name, Type = ProductType.Product, Features = apps.ToList() };

        private readonly ProductModel _first = Product("First", App("a1"), App("a2"), App("free", AppCommercialType.Free));
        private readonly ProductModel _second = Product("Second", App("a3"));
        private readonly ProductModel _other = Product("Other", App("a4"));
        private readonly ProductModel _suite;

        public ModelRulesTests()
        {
            // Products = { ... } is a collection initializer that calls Add on the list
            // ProductModel already holds; it assigns no new list.
            _suite = new ProductModel { Guid = "suite-guid", Name = "Suite", Type = ProductType.ProductGroup, IsRootProduct = true, Products = { _first, _second } };
        }

        /// <summary>
        /// A new list on each access, so RemoveDuplicateProducts on one copy leaves later copies
        /// whole.
        /// </summary>
        private List<ProductModel> Catalogue => new List<ProductModel> { _suite, _first, _second, _other };

        [Fact]
        public void ALicenceNamesTheWholeGroupANestedProductSingleProductsOrFeaturesWithoutProduct()
        {
            // a1, A2 and a3 are every commercial app in Suite (the free app is not needed), so the
            // group is named; a1 and a2 name only First; with a1, a3 and a4, a1 completes no
            // product and drops out, leaving Second and Other.
            Assert.Equal(new[] { "Suite" }, Catalogue.GetProductsByAppShortNames(new[] { "a1", "A2", "a3" }, false).Select(p => p.Name));
            Assert.Equal(new[] { "First" }, Catalogue.GetProductsByAppShortNames(new[] { "a1", "a2" }, false).Select(p => p.Name));
            Assert.Equal(new[] { "Second", "Other" }, Catalogue.GetProductsByAppShortNames(new[] { "a1", "a3", "a4" }, false).Select(p => p.Name));

            // With true, an unknown name is kept as a LicenseOnly product named by it, after the
            // known ones.
            var withUnknown = Catalogue.GetProductsByAppShortNames(new[] { "a3", "TRIALONLY" }, true);
            Assert.Equal(new[] { "Second", "TRIALONLY" }, withUnknown.Select(p => p.Name));
            Assert.Equal(ProductType.LicenseOnly, withUnknown[1].Type);
        }

        [Fact]
        public void AGroupsAppsAndTheGroupsOfAProductAreFound()
        {
            // Nested products' features come out flattened in order, the free app included.
            Assert.Equal(new[] { "a1-guid", "a2-guid", "free-guid", "a3-guid" }, _suite.GetSingleApps().Select(a => a.Guid));
            Assert.Equal(new[] { "Suite" }, Catalogue.GetProductGroupsByProduct(_second).Select(p => p.Name));
            Assert.Empty(Catalogue.GetProductGroupsByProduct(_other));

            // A product with null Features is put first in the group; the lookup must still find
            // Suite.
            _suite.Products.Insert(0, new ProductModel { Features = null });
            Assert.Equal(new[] { "Suite" }, Catalogue.GetProductGroupsByAppModel(_second.Features[0]).Select(p => p.Name));
        }

        [Fact]
        public void ProductsWhoseAppsAnotherProductHoldsAreDuplicates()
        {
            var products = Catalogue;
            // First and Second go because Suite holds their apps; with two products holding the
            // same apps, Other goes and Copy stays.
            ProductCombinationUtils.RemoveDuplicateProducts(products);
            var sameApps = new List<ProductModel> { _other, Product("Copy", App("a4")) };
            ProductCombinationUtils.RemoveDuplicateProducts(sameApps);

            Assert.Equal(new[] { "Suite", "Other" }, products.Select(p => p.Name));
            Assert.Equal(new[] { "Copy" }, sameApps.Select(p => p.Name));
        }
    }
}
