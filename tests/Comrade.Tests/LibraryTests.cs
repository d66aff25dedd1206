using System;
using System.Linq;
using System.Threading;
using Comrade.RetailProducts;
using ComradeServer;
using Xunit;

namespace Comrade.Tests
{
    /// <summary>
    /// The owned games, their keys and product information (002 RetailProducts) against the stand-in's product service.
    /// </summary>
    [Collection("StandIn")]
    public class LibraryTests
    {
        private readonly StandInFixture standIn;

        public LibraryTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        private static ProductManager.OwnedProductsEventArgs Owned(string ticket)
        {
            ProductManager manager = new ProductManager();
            ProductManager.OwnedProductsEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            manager.GetOwnedProductsCompleted += (s, e) => { result = e; done.Set(); };
            manager.GetOwnedProductsAsync(ticket);
            Assert.True(done.WaitOne(10000));
            return result;
        }

        [Fact]
        public void OwnedGamesComeWithTheirInformationAndKeysInOneRoundPerSource()
        {
            string ticket = Guid.NewGuid().ToString("N");
            ProductManager.OwnedProductsEventArgs none = Owned(ticket);
            Assert.False(none.Error);
            Assert.Empty(none.OwnedProducts);

            ProductService.Own(standIn.Server, ticket, 201, "CD Key", "AB12-CD34");
            ProductService.Own(standIn.Server, ticket, 203, null, null);
            ProductService.Own(standIn.Server, ticket, 301, "Map Key", "MAPS-0001");
            ProductManager.OwnedProductsEventArgs owned = Owned(ticket);

            Assert.False(owned.Error);
            Assert.Equal(new[] { 201, 203 }, owned.OwnedProducts.Select(p => p.ProductID));
            Product game = owned.OwnedProducts[0];
            Assert.True(game.Owned);
            Assert.Equal(Product.ProductTypes.Game, game.Type);
            Assert.Equal(1001, game.FileID);
            Assert.Equal("The arena shooter, to download.", game.Description);
            ProductKey key = Assert.Single(game.ProductKeys);
            Assert.Equal("CD Key", key.Title);
            Assert.Equal("AB12-CD34", key.Key);
            Assert.Equal("The strategy game, from the second source.", owned.OwnedProducts[1].Description);
            Assert.Null(owned.OwnedProducts[1].ProductKeys);
            Assert.Empty(Owned(Guid.NewGuid().ToString("N")).OwnedProducts);
        }
    }
}
