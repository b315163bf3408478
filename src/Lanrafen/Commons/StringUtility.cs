using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanrafen.Commons
{
    public static class StringUtility
    {
        /// <summary>
        /// Cuts s into pieces of size characters; the last piece may be shorter.
        /// </summary>
        public static IEnumerable<string> SizeSplit(string s, int size)
        {
            for (var i = 0; i < s.Length; i += size)
            {
                yield return s.Substring(i, Math.Min(size, s.Length - i));
            }
        }

        /// <summary>
        /// Appends the parameters, escaped, to the url's query.
        /// </summary>
        public static string AddUrlParams(string url, Dictionary<string, string> param)
        {
            var query = string.Join("&", param.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return query.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + query;
        }
    }
}
