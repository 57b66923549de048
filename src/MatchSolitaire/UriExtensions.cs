using System;
using System.Collections.Specialized;
using System.Net;

namespace MatchSolitaire
{
    static class UriExtensions
    {
        /// <summary>
        /// Parses out the value of the query string and returns key value pair of results.
        /// </summary>
        /// <param name="uri">URI to process.</param>
        /// <returns>Key value pair of query params.</returns>
        /// <exception cref="ArgumentNullException">If URI is null.</exception>
        public static NameValueCollection ParseQuery(this Uri uri)
        {
            if (null == uri)
                throw new ArgumentNullException("uri");

            return ParseQueryString(uri.Query);
        }

        /// <summary>
        /// Keys and values are URL-decoded, and repeated keys keep every value. A part without '='
        /// is added under a null key with the whole part as its value. For example,
        /// "?a=1&amp;b&amp;a=2" gives a: "1","2" and null: "b".
        /// </summary>
        private static NameValueCollection ParseQueryString(string query)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            var result = new NameValueCollection();

            var len = query.Length;
            // Uri.Query keeps its leading '?', so it is skipped.
            var offset = (len > 0 && query[0] == '?' ? 1 : 0);
            
            if (len == offset)
                return result;

            for (;;)
            {
                // Index just past the equals character
                var equals = -1;

                // Find the ampersand that terminates the parameter
                var amp = -1;
                for (var i = offset; i < len; ++i)
                {
                    // Only the first '=' splits the part; "a=b=c" gives key "a" and value "b=c".
                    if (equals == -1 && query[i] == '=')
                        equals = i + 1;
                    else if (query[i] == '&')
                    {
                        amp = i;
                        break;
                    }
                }

                string key;
                if (equals == -1)
                {
                    key = null;
                    // With no '=', the value starts at the beginning of the part.
                    equals = offset;
                }
                else
                    key = WebUtility.UrlDecode(query.Substring(offset, equals - offset - 1));

                if (amp < 0)
                    amp = query.Length;

                offset = amp + 1;

                var value = WebUtility.UrlDecode(query.Substring(equals, amp - equals));
                
                // Preserve null keys
                result.Add(key, value);

                // After the last part, offset is len + 1 and the loop ends. A trailing '&' leaves
                // offset equal to len, so "a=1&" also adds a null key with an empty value.
                if (offset > len)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checks whether a given Uri is prefixed by the current Uri.
        /// </summary>
        /// <param name="baseUri">The current Uri assumed to be a potential base address.</param>
        /// <param name="uri">The Uri to test for being a prefix of the current base Uri.</param>
        /// <param name="matchHttpOrHttps">If true, Uri schemes of HTTP and HTTPS are regarded as a match, otherwise the two Uri must have identical schemes.</param>
        /// <returns>True if the given Uri is prefixed by the current base Uri, otherwise false.</returns>
        public static bool IsPrefixOf(this Uri baseUri, Uri uri, bool matchHttpOrHttps = false)
        {
            if (null == baseUri)
                throw new ArgumentNullException("baseUri");
            if (null == uri)
                throw new ArgumentNullException("uri");

            if (!baseUri.IsAbsoluteUri)
                throw new ArgumentException("Argument must be an absolute Uri.", "baseUri");
            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("Argument must be an absolute Uri.", "uri");

            // Test scheme.
            if (matchHttpOrHttps)
            {
                // Only uri's scheme is tested here, so any http or https uri passes whatever
                // baseUri's scheme is.
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    return false;
            }
            else
            {
                if (baseUri.Scheme != uri.Scheme)
                    return false;
            }

            // Test host.
            if (baseUri.Host != uri.Host)
                return false;

            // Test path.
            var basePath = baseUri.AbsolutePath;
            // A slash is appended to both paths so that "/app" does not prefix "/apples", while
            // "/app" still matches "/app" and "/app/x". Case is ignored.
            if (!basePath.EndsWith(@"/"))
                basePath += @"/";
            var path = uri.AbsolutePath;
            if (!path.EndsWith(@"/"))
                path += @"/";
            return path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
