/*
 * Fetches product data from a product web service in two event-driven chains, each reported
 * through its own completion event. The owned chain gets the user's owned products and keeps the
 * game-type ones. It fills in their details one source at a time, then attaches the user's keys
 * before raising GetOwnedProductsCompleted. The catalogue chain serves requested IDs from a
 * two-minute in-memory cache, asking the service only for missing ones before raising
 * GetProductsCompleted. Both chains share one proxy, one result collection and the busy flag, so
 * calls made while busy are logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BelbeTia.Core.Diagnostics;
using System.Configuration;
namespace Comrade.RetailProducts
{
    internal class ProductManager
    {
        /// <summary>
        /// Source sent to the service when the caller or the pending products give none.
        /// </summary>
        const string DefaultSource = "RET";
        /// <summary>
        /// Cache entries older than this many minutes are dropped by UpdateCache before each
        /// catalogue request.
        /// </summary>
        const double MaxCacheTime = 2; // minutes

        public class OwnedProductsEventArgs : EventArgs
        {
            public bool Error;
            public System.Collections.ObjectModel.ObservableCollection<Product> OwnedProducts;
            public OwnedProductsEventArgs(bool error, System.Collections.ObjectModel.ObservableCollection<Product> ownedProducts)
            {
                Error = error;
                OwnedProducts = ownedProducts;
            }
        }

        public class ProductsEventArgs : EventArgs
        {
            public bool Error;
            public System.Collections.ObjectModel.ObservableCollection<Product> Products;
            public ProductsEventArgs(bool error, System.Collections.ObjectModel.ObservableCollection<Product> products)
            {
                Error = error;
                Products = products;
            }
        }

        public delegate void OwnedProductsEventHandler(object sender, OwnedProductsEventArgs e);
        public event OwnedProductsEventHandler GetOwnedProductsCompleted;
        
        public delegate void ProductsEventHandler(object sender, ProductsEventArgs e);
        public event ProductsEventHandler GetProductsCompleted;

        private ProductServices productServices;
        /// <summary>
        /// One result collection is reused by every request: it is cleared at the start of each
        /// call and passed as-is in the event arguments, so a subscriber holding it sees it emptied
        /// by the next call.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Product> products = new System.Collections.ObjectModel.ObservableCollection<Product>();
        /// <summary>
        /// Keyed by product ID; filled by both detail handlers and read by GetProductsAsync.
        /// </summary>
        private Dictionary<int, CacheItem> productCache = new Dictionary<int, CacheItem>();
        /// <summary>
        /// IDs of the latest catalogue request in the caller's order; the catalogue reply handler
        /// lists products in this order.
        /// </summary>
        private List<int> requestedProductIDs = new List<int>();
        /// <summary>
        /// Owned products still waiting for their detail lookup, keyed by product ID; an entry
        /// leaves when a detail reply contains its ID.
        /// </summary>
        private Dictionary<int, Product> pendingProductInfo = new Dictionary<int, Product>();
        /// <summary>
        /// Set when a request starts and cleared on every terminal path of either chain, including
        /// failures to start a call.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Kept from GetOwnedProductsAsync so the keys request at the end of the owned chain can
        /// reuse it.
        /// </summary>
        private string gpTicket;

        /// <summary>
        /// Pairs a cached product with the time it was cached or last refreshed, which UpdateCache
        /// checks for expiry.
        /// </summary>
        class CacheItem
        {
            private DateTime addedTime;
            public DateTime AddedTime
            {
                get { return addedTime; }
                set { addedTime = value; }
            }

            private Product product;
            public Product Product
            {
                get { return product; }
                set { product = value; }
            }

            public CacheItem(DateTime _addedTime, Product _product)
            {
                addedTime = _addedTime;
                product = _product;
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
        }

        /// <summary>
        /// Starts the owned chain; results arrive later through GetOwnedProductsCompleted, never as
        /// a return value.
        /// </summary>
        public void GetOwnedProductsAsync(string _gpTicket)
        {
            if (IsBusy)
            {
                Log.Info("GetOwnedProductsAsync called when already Busy.");
                return;
            }
            try
            {
                isBusy = true;
                // Both collections are emptied so products from an earlier run don't mix into this
                // one.
                products.Clear();
                pendingProductInfo.Clear();
                gpTicket = _gpTicket;
                // A fresh proxy is made for each run; an AppSettings entry named
                // ProductWebServices, when not empty, overrides its URL.
                productServices = new ProductServices();
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ProductWebServices"]))
                    productServices.Url = ConfigurationManager.AppSettings["ProductWebServices"];
                // The handler is attached before the call so the completion can't be missed; each
                // handler detaches itself when it runs.
                productServices.GetOwnedProductsCompleted += new GetOwnedProductsCompletedEventHandler(productServices_GetOwnedProductsCompleted);
                productServices.GetOwnedProductsAsync(gpTicket);
            }
            catch (Exception ex)
            {
                isBusy = false;
                this.productServices.GetOwnedProductsCompleted -= new GetOwnedProductsCompletedEventHandler(productServices_GetOwnedProductsCompleted);
                Log.Warning("Unable to start GetOwnedProductsAsync() ", ex);
            }
        }

        /// <summary>
        /// Starts the catalogue chain for the given IDs; results arrive through
        /// GetProductsCompleted.
        /// </summary>
        public void GetProductsAsync(List<int> productIDs, string source)
        {
            if (IsBusy)
            {
                Log.Info("GetProductsAsync called when already Busy.");
                return;
            }

            // Expired entries are dropped first so a stale product counts as uncached and is
            // fetched again.
            UpdateCache();
            requestedProductIDs = productIDs;
            List<int> uncachedProducts = ProductsNotInCache(requestedProductIDs);
            
            // If we have all the products in cache already.
            if (uncachedProducts.Count == 0 && GetProductsCompleted != null)
            {
                // This shortcut is taken only when every ID is cached and someone is subscribed:
                // the event is raised synchronously inside this call, with the cached Product
                // objects themselves rather than copies. Without a subscriber the code goes on to
                // the service request.
                isBusy = true;
                products.Clear();
                // Example: a request for [5, 2] with both cached lists cached 5 then cached 2; a
                // duplicate ID is listed twice.
                foreach (int productID in requestedProductIDs)
                    products.Add(productCache[productID].Product);
                GetProductsCompleted(this, new ProductsEventArgs(false, products));
                isBusy = false;
                return;
            }

            // Otherwise we need to retrieve the products not in cache.
            try
            {
            isBusy = true;
            products.Clear();
            productServices = new ProductServices();
            productServices.GetProductInfoCompleted += new GetProductInfoCompletedEventHandler(productServices_GetProductInfoCompleted);
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ProductWebServices"]))
                productServices.Url = ConfigurationManager.AppSettings["ProductWebServices"];
            // Only uncached IDs are sent, as a comma list; an empty source falls back to
            // DefaultSource.
            productServices.GetProductInfoAsync(CommaList(uncachedProducts), string.IsNullOrEmpty(source) ? DefaultSource : source);
            }
            catch (Exception ex)
            {
                isBusy = false;
                this.productServices.GetProductInfoCompleted -= new GetProductInfoCompletedEventHandler(productServices_GetProductInfoCompleted);
                Log.Warning("Unable to start GetProductsAsync() ", ex);
            }

        }

        public void AsyncCancel()
        {
            // Does nothing when idle or before any proxy exists.
            if (!IsBusy)
                return;
            if (productServices == null)
                return;
            // Cancels the pending call on the shared proxy; a handler that then receives Cancelled
            // reports it as an error through its completion event.
            productServices.CancelAsync(null);
        }

        private void productServices_GetOwnedProductsCompleted(object sender, GetOwnedProductsCompletedEventArgs e)
        {
            productServices.GetOwnedProductsCompleted -= new GetOwnedProductsCompletedEventHandler(productServices_GetOwnedProductsCompleted);
            // A cancelled or failed call reports Error true; a null or empty result reports Error
            // false with an empty list, meaning no owned products.
            if (e.Cancelled || e.Error != null || e.Result == null || e.Result.Length == 0)
            {
                if (GetOwnedProductsCompleted != null)
                {
                    // This is 'ok', we can just treat it as no owned products.
                    GetOwnedProductsCompleted(this, new OwnedProductsEventArgs((e.Cancelled || e.Error != null), products));
                }
                isBusy = false;
                return;
            }
            foreach (ComradeUserOwnedProduct userOwnedProduct in e.Result)
            {
                // Only game-type products are kept; other types are skipped.
                if (userOwnedProduct.ProductTypeID == (int)Product.ProductTypes.Game)
                {
                    Product newProduct = new Product();
                    newProduct.Owned = true;
                    newProduct.ProductID = userOwnedProduct.ProductID;
                    newProduct.FileID = userOwnedProduct.FileID;
                    newProduct.Name = userOwnedProduct.Name;
                    newProduct.OrderDate = userOwnedProduct.OrderDate;
                    newProduct.Summary = userOwnedProduct.Summary;
                    newProduct.Type = (Product.ProductTypes)userOwnedProduct.ProductTypeID;
                    newProduct.Source = userOwnedProduct.Source;
                    newProduct.NIBID = userOwnedProduct.GameID;
                    products.Add(newProduct);
                    // If the reply lists a product ID twice, the list gets both entries but only
                    // one lookup is queued.
                    if (!pendingProductInfo.ContainsKey(newProduct.ProductID))
                        pendingProductInfo.Add(newProduct.ProductID, newProduct);
                }
            }
            // Next step: look up details for the queued products.
            RequestProductInfo();
        }
        
        /// <summary>
        /// Second step of the owned chain; it may run several times, once for each source batch
        /// sent by RequestProductInfo.
        /// </summary>
        private void productServices_GetOwnedProductInfoCompleted(object sender, GetProductInfoCompletedEventArgs e)
        {
            productServices.GetProductInfoCompleted -= new GetProductInfoCompletedEventHandler(productServices_GetOwnedProductInfoCompleted);
            if (e.Cancelled || e.Error != null || e.Result == null || e.Result.Length == 0)
            {
                if (GetOwnedProductsCompleted != null)
                {
                    // This is 'ok', we can just treat it as no owned products.
                    GetOwnedProductsCompleted(this, new OwnedProductsEventArgs((e.Cancelled || e.Error != null), products));
                }
                isBusy = false;
                return;
            }
            foreach (ComradeProductInfo productInfo in e.Result)
            {
                Product product = null;
                // A cached entry is updated in place and its time reset, so the refreshed details
                // stay cached for another two minutes.
                if (productCache.ContainsKey(productInfo.ProductID))
                {
                    CacheItem item = productCache[productInfo.ProductID];
                    product = item.Product;
                    item.AddedTime = DateTime.Now; // Bump the time.
                }
                else
                    product = new Product();

                product.Owned = true;
                product.ProductID = productInfo.ProductID;
                product.Name = productInfo.Name;
                // The cached product gets no order date; the list entry keeps the order date from
                // the first step because OrderDate isn't copied below.
                product.OrderDate = DateTime.MinValue;
                product.Summary = productInfo.Summary;
                product.Type = (Product.ProductTypes)productInfo.ProductTypeID;
                product.AddToCartUrl = productInfo.AddToCartUrl;
                product.Description = productInfo.Description;
                product.FileID = productInfo.FileID;
                product.Icon = productInfo.Icon;
                product.Image = productInfo.Image;
                product.InfoUrl = productInfo.InfoUrl;
                product.Price = productInfo.Price;
                product.Source = productInfo.Source;
                product.NIBID = productInfo.GameID;

                if (!productCache.ContainsKey(product.ProductID))
                    productCache.Add(product.ProductID, new CacheItem(DateTime.Now, product));
                
                // Details are copied onto the matching list entry instead of replacing it, so
                // Owned and OrderDate from the first step are kept; only the first match is
                // updated.
                foreach (Product p in products)
                {
                    if (p.ProductID == product.ProductID)
                    {
                        p.Name = product.Name;
                        p.Summary = product.Summary;
                        p.Type = product.Type;
                        p.AddToCartUrl = product.AddToCartUrl;
                        p.Description = product.Description;
                        p.FileID = product.FileID;
                        p.Icon = product.Icon;
                        p.Image = product.Image;
                        p.InfoUrl = product.InfoUrl;
                        p.Price = product.Price;
                        p.Source = product.Source;
                        p.NIBID = product.NIBID;
                        break;
                    }
                }

                // Removing the ID ends its wait; IDs the reply doesn't contain stay pending for
                // the next round.
                if (pendingProductInfo.ContainsKey(product.ProductID))
                    pendingProductInfo.Remove(product.ProductID);
            }

            // Request more?
            if (pendingProductInfo.Count > 0)
            {
                // Another batch, for example a remaining source, is requested before keys.
                RequestProductInfo();
                return;
            }

            // No - request keys.

            try
            {
            // Request keys
            productServices.GetComradeUserKeysCompleted += new GetComradeUserKeysCompletedEventHandler(productServices_GetComradeUserKeysCompleted);
            // Last step: all details are in, so keys are requested with the stored ticket.
            productServices.GetComradeUserKeysAsync(gpTicket);
            }
            catch (Exception ex)
            {
                productServices.GetComradeUserKeysCompleted -= new GetComradeUserKeysCompletedEventHandler(productServices_GetComradeUserKeysCompleted);
                Log.Warning("Unable to start GetComradeUserKeysAsync() ", ex);
                if (GetOwnedProductsCompleted != null)
                {
                    // This is 'ok', we can just treat it as no owned products.
                    GetOwnedProductsCompleted(this, new OwnedProductsEventArgs(true, products));
                }
                isBusy = false;
            }
        
        }

        /// <summary>
        /// Requests details for one source at a time: the first enumerated pending entry's source
        /// is taken and only pending IDs with that source are sent. Example: pending 10 and 12 from
        /// RET and 11 from another source gives a request for "10,12" with RET if 10 comes first,
        /// then one for "11" after that reply.
        /// </summary>
        private void RequestProductInfo()
        {
            List<int> ownedProductIDs = new List<int>();
            string ownedProductSource = string.Empty;
            foreach (KeyValuePair<int, Product> kvp in pendingProductInfo)
            {
                if (ownedProductSource == string.Empty)
                    ownedProductSource = kvp.Value.Source;
                if (ownedProductSource == kvp.Value.Source)
                    ownedProductIDs.Add(kvp.Value.ProductID);
            }
            try
            {
            // Bash together a product request and request product info.
            productServices.GetProductInfoCompleted += new GetProductInfoCompletedEventHandler(productServices_GetOwnedProductInfoCompleted);
            productServices.GetProductInfoAsync(CommaList(ownedProductIDs), string.IsNullOrEmpty(ownedProductSource) ? DefaultSource : ownedProductSource);
            }
            catch (Exception ex)
            {
                productServices.GetProductInfoCompleted -= new GetProductInfoCompletedEventHandler(productServices_GetOwnedProductInfoCompleted);
                Log.Warning("Unable to start OwnedProducts::GetProductInfoAsync() ", ex);
                if (GetOwnedProductsCompleted != null)
                {
                    // This is 'ok', we can just treat it as no owned products.
                    GetOwnedProductsCompleted(this, new OwnedProductsEventArgs(true, products));
                }
                isBusy = false;
            }
        
        }

        /// <summary>
        /// Final step of the owned chain: each returned key is attached to every list entry with
        /// its product ID, creating the key collection on first use.
        /// </summary>
        private void productServices_GetComradeUserKeysCompleted(object sender, GetComradeUserKeysCompletedEventArgs e)
        {
            productServices.GetComradeUserKeysCompleted -= new GetComradeUserKeysCompletedEventHandler(productServices_GetComradeUserKeysCompleted);
            // No keys is not a failure: the products gathered so far are still reported, with
            // Error false unless the call was cancelled or failed.
            if (e.Cancelled || e.Error != null || e.Result == null || e.Result.Length == 0)
            {
                if (GetOwnedProductsCompleted != null)
                {
                    // This is 'ok', we can just treat it as no owned products.
                    GetOwnedProductsCompleted(this, new OwnedProductsEventArgs((e.Cancelled || e.Error != null), products));
                }
                isBusy = false;
                return;
            }

            foreach (ComradeUserKey key in e.Result)
            {
                ProductKey productKey = new ProductKey();
                productKey.ActivationCount = key.ActivationCount;
                productKey.Description = key.Description;
                productKey.ExpirationDate = key.ExpirationDate;
                productKey.Key = key.Key;
                productKey.ProductID = key.ProductID;
                productKey.Purpose = key.Purpose;
                productKey.RemainingActivationCount = key.RemainingActivationCount;
                productKey.Title = key.Title;
                // Find Product...
                bool foundKey = false;
                foreach (Product product in products)
                {
                    if (productKey.ProductID == product.ProductID)
                    {
                        if(product.ProductKeys == null)
                            product.ProductKeys = new System.Collections.ObjectModel.ObservableCollection<ProductKey>();
                        product.ProductKeys.Add(productKey);
                        foundKey = true;
                    }
                }
                // A key whose product ID matches no entry is logged and dropped.
                if (!foundKey)
                {
                    Log.Warning("Key found for a product not in the list.  ProductID: "+productKey.ProductID.ToString());
                }
            }

            // Success path: reports the complete list with Error false.
            if (GetOwnedProductsCompleted != null)
                GetOwnedProductsCompleted(this, new OwnedProductsEventArgs(false, products));
            isBusy = false;
        
        }

        /// <summary>
        /// Handles the reply for the catalogue chain. New items go into the cache, and the requested
        /// products it holds are then listed from it.
        /// </summary>
        void productServices_GetProductInfoCompleted(object sender, GetProductInfoCompletedEventArgs e)
        {
            // Detaches itself first, since the shared proxy keeps its handlers across requests.
            productServices.GetProductInfoCompleted -= new GetProductInfoCompletedEventHandler(productServices_GetProductInfoCompleted);
            // A cancelled or failed call reports Error true; an empty reply reports Error false
            // with an empty list.
            if (e.Cancelled || e.Error != null || e.Result == null || e.Result.Length == 0)
            {
                if (GetProductsCompleted != null)
                {
                    // This is 'ok', we can just treat it as no products.
                    GetProductsCompleted(this, new ProductsEventArgs((e.Cancelled || e.Error != null), products));
                }
                isBusy = false;
                return;
            }

            // Construct the cache
            foreach (ComradeProductInfo productInfo in e.Result)
            {
                Product product = new Product();
                product.Owned = false;
                product.ProductID = productInfo.ProductID;
                product.Name = productInfo.Name;
                product.OrderDate = DateTime.MinValue;
                product.Summary = productInfo.Summary;
                product.Type = (Product.ProductTypes)productInfo.ProductTypeID;
                product.AddToCartUrl = productInfo.AddToCartUrl;
                product.Description = productInfo.Description;
                product.FileID = productInfo.FileID;
                product.Icon = productInfo.Icon;
                product.Image = productInfo.Image;
                product.InfoUrl = productInfo.InfoUrl;
                product.Price = productInfo.Price;
                product.Source = productInfo.Source;
                product.NIBID = productInfo.GameID;
                // Only uncached IDs were requested, so each returned ID is new to the cache;
                // Dictionary.Add throws on a duplicate key.
                productCache.Add(product.ProductID, new CacheItem(DateTime.Now, product));
            }

            // Spit out info for the product manager.
            foreach (int productID in requestedProductIDs)
            {
                // An id the service returned no info for (delisted or invalid) is left out.
                if (!productCache.ContainsKey(productID))
                    continue;
                // Copies go out here, so changes made by subscribers don't reach the cached
                // products; walking requestedProductIDs also brings in IDs that were already
                // cached before the request.
                products.Add(productCache[productID].Product.Copy());
            }

            if (GetProductsCompleted != null)
                GetProductsCompleted(this, new ProductsEventArgs(false, products));

            isBusy = false;
        }

        /// <summary>
        /// Removes entries older than MaxCacheTime. Example: an entry cached at 10:00 expires at
        /// 10:02, so at 10:03 it is removed. Entries are collected first because removing from a
        /// dictionary while enumerating it throws.
        /// </summary>
        private void UpdateCache()
        {
            // Check for expiration
            List<CacheItem> itemsToDelete = new List<CacheItem>();
            foreach (CacheItem item in productCache.Values)
            {
                if (item.AddedTime.AddMinutes(MaxCacheTime) < DateTime.Now)
                    itemsToDelete.Add(item);
            }
            foreach (CacheItem deleteItem in itemsToDelete)
            {
                productCache.Remove(deleteItem.Product.ProductID);
            }
        }

        /// <summary>
        /// Returns the requested IDs missing from the cache, in request order; duplicates stay
        /// duplicated.
        /// </summary>
        private List<int> ProductsNotInCache(List<int> requestedProducts)
        {
            // Find uncached products
            List<int> toBeCached = new List<int>();
            foreach (int productID in requestedProducts)
            {
                if (!productCache.ContainsKey(productID))
                {
                    toBeCached.Add(productID);
                    continue;
                }
            }
            return toBeCached;
        }
        /// <summary>
        /// Joins IDs with commas and no spaces: [3, 7, 9] gives "3,7,9", and an empty list gives an
        /// empty string.
        /// </summary>
        private string CommaList(List<int> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (int item in list)
            {
                if (sb.Length == 0)
                    sb.Append(item.ToString());
                else
                    sb.Append("," + item.ToString());
            }
            return sb.ToString();
        }
    }
}
