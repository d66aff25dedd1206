/*
 * Parses the query part of a URI string into a name-value collection and looks up single keys.
 */
using System;
using System.Collections.Specialized;


namespace Comrade.UI.WPF.Pages
{
    class PageHelper
    {
        /// <summary>
        /// Returns null when the key is absent.
        /// </summary>
        public static string GetQueryValue(string uri, string key)
        {
            NameValueCollection queries = PageHelper.ParseQueryString(uri);
            return queries.Get(key);
        }

        /// <summary>
        /// Returns an empty collection when there is no '?'. It throws ArgumentException when '?'
        /// ends the string, or when a pair lacks exactly one '=' with both sides non-empty (for
        /// example "a=b=c"). Values are not URL-decoded.
        /// </summary>
        public static NameValueCollection ParseQueryString(string uri)
        {
            NameValueCollection results = new NameValueCollection();
            int pos = uri.IndexOf('?');
            if (pos < 0)
                return results;

            string queryPart = uri.Substring(pos + 1);
            if (string.IsNullOrEmpty(queryPart))
                throw new ArgumentException("Invalid uri");

            string[] pairs = queryPart.Split(new char[] { '&' });
            foreach (var kvPair in pairs)
            {
                string[] kv = kvPair.Split(new char[] { '=' });
                if (kv.Length != 2 || string.IsNullOrEmpty(kv[0]) || string.IsNullOrEmpty(kv[1]))
                    throw new ArgumentException("Invalid uri");

                // For a duplicate key the first value is kept, so "p?a=1&a=2" yields a=1.
                if (results.Get(kv[0]) == null)
                    results.Add(kv[0], kv[1]);
            }

            return results;
        }
    }
}
