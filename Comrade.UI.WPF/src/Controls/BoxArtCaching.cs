using System;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Where box art is read from. A web image is kept in the system's download cache, which the
    /// image loader uses, so the location itself is the cache's key.
    /// </summary>
    public static class BoxArtCaching
    {
        /// <summary>
        /// The URI of the box art at location; null for no location or one that is not an
        /// absolute URI.
        /// </summary>
        public static Uri CreateCacheUri(string location)
        {
            Uri uri;
            if (String.IsNullOrEmpty(location) || !Uri.TryCreate(location, UriKind.Absolute, out uri))
                return null;
            return uri;
        }
    }
}
