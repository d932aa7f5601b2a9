// Stand-in for the maker's RenraZo.Xamarin.Infrastructure.Utils URL helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenraZo.Xamarin.Infrastructure.Utils
{
    public static class UrlQuery
    {
        /// <summary>
        /// The query parameters of an absolute or custom-scheme URL, decoded; a repeated name keeps
        /// its last value.
        /// </summary>
        public static IDictionary<string, string> Parse(string url)
        {
            var result = new Dictionary<string, string>();
            var start = url.IndexOf('?');
            if (start < 0) return result;

            var end = url.IndexOf('#', start);
            var query = end < 0 ? url.Substring(start + 1) : url.Substring(start + 1, end - start - 1);
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                result[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Appends the parameters with a value to the URL's query string.
        /// </summary>
        public static string Append(string url, IDictionary<string, string> parameters)
        {
            var query = string.Join("&", parameters
                .Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            if (query.Length == 0) return url;

            return url + (url.Contains('?') ? "&" : "?") + query;
        }

        private static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
    }
}
