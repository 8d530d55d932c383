/*
 * Lets System.Uri hold sip, sips and tel addresses by registering a parser that accepts any string
 * and cuts every component out of Uri.OriginalString with three regular expressions.
 * RegisterSipUri must run once before such Uris are built. It registers a separate instance per
 * scheme, and OnRegister stores that scheme's default port for GetComponents to return when an
 * address names none. GetComponents answers simple components from rUserInfo, rParameters and
 * rHeaders and builds compound ones by calling itself. The static Equals compares two such Uris
 * part by part, using ParseHeaders and ParseParameters, whose dictionaries match keys with
 * KeyComparer.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace LyncPlugin.Sip
{
    public class SipUriParser : GenericUriParser
    {
        /// <summary>
        /// Port reported when the address has none, for example "5060" for sip and "-1" for tel. It
        /// stays empty until OnRegister runs.
        /// </summary>
        private string defaultPort = "";

        // Regular expression used to parse userinfo: a sip or sips user ends at '@', a tel number
        // has no host and stands as the user
        private static Regex rUserInfo = new Regex(@"(?<Scheme>\w+)\:(?:(?:(?<User1>[\w-\+\.%\*]+)\:)?(?<User2>[\w-\+\.%\*]+)@|(?<=^tel:)(?<User2>[\w-\+\.%\*]+))?(?<Host>[\w-\+\.]+)?(?:\:(?<Port>[\d]+))?");

        // Regular expression used to extract URI parameters
        private static Regex rParameters = new Regex(@"(?<Parameters>(?<=;)[\w%]+\=[\w%]+(?=[;\?\s]|$))*");

        // Regular expression used to extract URI headers
        private static Regex rHeaders = new Regex(@"(?<Headers>(?<=[\?&]).+?\=.+?(?=[&;\?\s]|$))");

        /// <summary>
        /// Set after all three registrations, so later calls to RegisterSipUri do nothing;
        /// registering a scheme a second time with UriParser.Register throws. The flag is not
        /// synchronized between threads.
        /// </summary>
        private static bool registered = false;

        /// <summary>
        /// Matches parameter and header names after percent-decoding and ignoring case, so
        /// "Transport", "transport" and "%74ransport" count as one key.
        /// </summary>
        private class KeyComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return Uri.UnescapeDataString(x).Equals(Uri.UnescapeDataString(y), StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                // The hash ignores case and escaping, as Equals does, so equal keys share a bucket.
                return Uri.UnescapeDataString(obj).ToLowerInvariant().GetHashCode();
            }
        }

        public SipUriParser(GenericUriParserOptions options) : base(options)
        {
        }

        /// <summary>
        /// Accepts every string for these schemes and never reports an error. A malformed address
        /// therefore still builds a Uri, and only the regex matches in GetComponents decide what
        /// each part contains.
        /// </summary>
        protected override void InitializeAndValidate(Uri uri, out UriFormatException parsingError)
        {
            parsingError = null;
        }

        /// <summary>
        /// Called by UriParser.Register with the port passed there. Each of the three scheme
        /// branches stores it as text, so each registered instance keeps its own scheme's port. Any
        /// other scheme name leaves the port empty.
        /// </summary>
        protected override void OnRegister(string schemeName, int defaultPort)
        {
            if (schemeName == "sip")
            {
                this.defaultPort = defaultPort.ToString();
            }
            if (schemeName == "sips")
            {
                this.defaultPort = defaultPort.ToString();
            }
            if (schemeName == "tel")
            {
                this.defaultPort = defaultPort.ToString();
            }
        }

        /// <summary>
        /// Registers one instance per scheme. The options allow an empty authority, which tel needs
        /// because it has no host; they also disable fragments and keep the path as written.
        /// </summary>
        public static void RegisterSipUri()
        {
            if (registered)
            {
                return;
            }

            GenericUriParserOptions options = GenericUriParserOptions.GenericAuthority |
                GenericUriParserOptions.AllowEmptyAuthority |
                GenericUriParserOptions.NoFragment |
                GenericUriParserOptions.DontConvertPathBackslashes |
                GenericUriParserOptions.DontCompressPath |
                GenericUriParserOptions.DontUnescapePathDotsAndSlashes;
            
            UriParser.Register(new SipUriParser(options), "sip", 5060);
            UriParser.Register(new SipUriParser(options), "sips", 5061);
            UriParser.Register(new SipUriParser(options), "tel", -1);

            registered = true;
        }

        /// <summary>
        /// Compares two sip, sips or tel Uris; both must be Uri instances, because the casts feed
        /// straight into OriginalString. Groups 1 to 5 of rUserInfo are Scheme, User1, User2, Host
        /// and Port; for "sip:100@pbx:5070" they are "sip", "", "100", "pbx" and "5070". Scheme and
        /// user compare case-sensitively, host and port ignore case, and ports compare as written:
        /// "sip:100@pbx" gives "pbx:" while "sip:100@pbx:5060" gives "pbx:5060", so the two differ.
        /// </summary>
        public static bool Equals(object objA, object objB)
        {
            Uri a = objA as Uri;
            Uri b = objB as Uri;

            // Break in components
            Match matchA = rUserInfo.Match(a.OriginalString);
            Match matchB = rUserInfo.Match(b.OriginalString);
            // Compare scheme
            if (matchA.Groups[1].Value.Equals(matchB.Groups[1].Value) == false)
            {
                return false;
            }

            // Compare username and password
            string userA = Uri.UnescapeDataString(matchA.Groups[2].Value + ":" + matchA.Groups[3].Value);
            string userB = Uri.UnescapeDataString(matchB.Groups[2].Value + ":" + matchB.Groups[3].Value);
            if (userA.Equals(userB) == false)
            {
                return false;
            }

            // Compare host and port
            string hostA = Uri.UnescapeDataString(matchA.Groups[4].Value + ":" + matchA.Groups[5].Value);
            string hostB = Uri.UnescapeDataString(matchB.Groups[4].Value + ":" + matchB.Groups[5].Value);
            if (hostA.Equals(hostB, StringComparison.InvariantCultureIgnoreCase) == false)
            {
                return false;
            }

            // Compare headers
            Dictionary<string, string> hdrA = ParseHeaders(a.Query);
            Dictionary<string, string> hdrB = ParseHeaders(b.Query);
            // Headers must match in both directions: each key must be present in the other Uri
            // with a value that is equal ignoring case. An extra header on either side therefore
            // makes the Uris differ.
            foreach (string key in hdrA.Keys)
            {
                string route = Uri.UnescapeDataString(key);
                if (hdrB.ContainsKey(route) == false ||
                    hdrB[route].Equals(hdrA[key], StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    return false;
                }
            }

            // Check if B has extra headers
            foreach (string key in hdrB.Keys)
            {
                string route = Uri.UnescapeDataString(key);
                if (hdrA.ContainsKey(route) == false ||
                    hdrA[route].Equals(hdrB[key], StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    return false;
                }
            }

            // Compare the parameters
            // Sometimes you get the user param and sometimes not.
            // If it is not in both uris compare the remainings. In this check
            // extra parameters user, ttl, method and transport are looked for
            // and the check fails if any of them is present.
            hdrA = ParseParameters(a.AbsolutePath);
            // From here hdrA and hdrB hold parameters. A parameter present in both Uris must match
            // ignoring case. One present in only one Uri is tolerated unless it is user, ttl,
            // method or transport. For example, ";user=phone" on one side only gives false, while
            // ";x=1" on one side only still gives true.
            hdrB = ParseParameters(b.AbsolutePath);
            // Check parameters of A
            foreach (string key in hdrA.Keys)
            {
                string param = Uri.UnescapeDataString(key);
                bool contained = hdrB.ContainsKey(param);
                if (contained && hdrB[key].Equals(hdrA[key], StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    return false;
                }
                else if (contained == false)
                {
                    if (param == "user" || param == "ttl" || param == "method" || param == "transport")
                    {
                        return false;
                    }
                }
            }

            // Check parameters of B
            foreach (string key in hdrB.Keys)
            {
                string param = Uri.UnescapeDataString(key);
                bool contained = hdrA.ContainsKey(param);
                if (contained && hdrA[key].Equals(hdrB[key], StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    return false;
                }
                else if (contained == false)
                {
                    if (param == "user" || param == "ttl" || param == "method" || param == "transport")
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Get URI components function
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="components"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        protected override string GetComponents(Uri uri, UriComponents components, UriFormat format)
        {
            // Every component is recomputed from OriginalString on each call. Flag combinations
            // not listed below fall through to an empty string.
            string aux = uri.OriginalString;
            string retStr = "";

            switch (components)
            {
                // The serialized form always shows a port, using the default when none is written.
                // For example, "sip:100@pbx;transport=tcp" becomes "sip:" + "100@pbx:5060" +
                // ";transport=tcp".
                case UriComponents.SerializationInfoString:
                    // "scheme:" followed by "userinfo@host:port", then parameters and headers.
                    return GetComponents(uri, UriComponents.Scheme, format) + ":" +
                        GetComponents(uri, UriComponents.StrongAuthority, format) +
                        GetComponents(uri, UriComponents.PathAndQuery, format);

                case UriComponents.Scheme:
                    {
                        // [sips]
                        return rUserInfo.Match(aux).Groups[1].Value;
                    }

                // With a password, "sip:100:pw@pbx" gives "100:pw"; without one, "sip:100@pbx"
                // gives "100". A tel number such as "tel:+123" also comes back here as the user.
                case UriComponents.UserInfo:
                    {
                        Match m = rUserInfo.Match(aux);
                        if (m.Groups[2].Value != "")
                        {
                            // {user,telephone}:password form
                            return m.Groups[2].Value + ":" + m.Groups[3].Value;
                        }
                        else
                        {
                            // {user,telephone} form
                            return m.Groups[3].Value;
                        }
                    }

                case UriComponents.Host:
                    {
                        // [hostname]
                        return rUserInfo.Match(aux).Groups[4].Value;
                    }

                // An empty Port group, meaning no ":digits" after the host, yields defaultPort.
                case UriComponents.Port:
                    {
                        string port;
                        port = rUserInfo.Match(aux).Groups[5].Value;
                        if (port == "")
                        {
                            return defaultPort;
                        }
                        else
                        {
                            return port;
                        }
                    }

                // The request form drops the user, so "sip:100@pbx;transport=tcp" gives
                // "sip:pbx:5060;transport=tcp".
                case UriComponents.HttpRequestUrl:
                    {
                        return GetComponents(uri, UriComponents.SchemeAndServer,
                                format) +
                                GetComponents(uri, UriComponents.PathAndQuery, format);
                    }

                // rParameters can match empty strings at many positions, which is why empty
                // matches are filtered out. For "sip:100@pbx;transport=tcp;user=phone", each pair
                // gets a trailing ';', the last ';' is removed, and the percent-decoded result is
                // "transport=tcp;user=phone".
                case UriComponents.Path:
                    {
                        MatchCollection matchC = rParameters.Matches(aux);
                        retStr = "";
                        if (matchC.Count > 0)
                        {
                            foreach (Match m in matchC)
                            {
                                if (m.Value != "")
                                {
                                    // Don't take empty parameters
                                    retStr += m.Value + ";";
                                }
                            }
                            if (retStr.Length > 0)
                            {
                                return Uri.UnescapeDataString(retStr.Remove(retStr.Length - 1));
                            }
                        }
                        return "";
                    }

                // The ';' is added back only when parameters exist, so an address without any
                // contributes nothing to PathAndQuery.
                case UriComponents.Path | UriComponents.KeepDelimiter:
                    {
                        // [;parameters]
                        retStr = GetComponents(uri, UriComponents.Path, format);
                        if (retStr.Equals("", StringComparison.Ordinal))
                        {
                            return "";
                        }
                        return ";" + retStr;
                    }

                // Works like Path but with '&' as the separator, so "sip:100@pbx?a=1&b=2" yields
                // the decoded "a=1&b=2".
                case UriComponents.Query:
                    {
                        // [?headers]
                        MatchCollection matchC = rHeaders.Matches(aux);
                        retStr = "";
                        if (matchC.Count > 0)
                        {
                            foreach (Match m in matchC)
                            {
                                if (m.Value != "")
                                {
                                    // Don't take empty headers
                                    retStr += m.Value + "&";
                                }
                            }
                            return Uri.UnescapeDataString(retStr.Remove(retStr.Length - 1));
                        }
                        return "";
                    }

                case UriComponents.Query | UriComponents.KeepDelimiter:
                    {
                        // [?headers]
                        retStr = GetComponents(uri, UriComponents.Query, format);
                        if (retStr.Equals("", StringComparison.Ordinal))
                        {
                            return "";
                        }
                        return "?" + retStr;
                    }

                // Always empty, in line with the NoFragment option given at registration.
                case UriComponents.Fragment:
                    {
                        // [#frag]
                        return "";
                    }

                case UriComponents.AbsoluteUri:
                    {
                        return GetComponents(uri, UriComponents.SerializationInfoString, format);
                    }

                case UriComponents.SchemeAndServer:
                    {
                        return GetComponents(uri, UriComponents.Scheme, format) + ":" + GetComponents(uri, UriComponents.HostAndPort, format);
                    }

                case UriComponents.StrongAuthority:
                    {
                        // [userinfo@]host:port; the '@' stands only between a user and a host.
                        string userInfo = GetComponents(uri, UriComponents.UserInfo, format);
                        string host = GetComponents(uri, UriComponents.Host, format);
                        // The port is always appended after ':', so a tel address with no host
                        // such as "tel:+123" yields "+123:-1".
                        return userInfo + (userInfo != "" && host != "" ? "@" : "") + host + ":" + GetComponents(uri, UriComponents.StrongPort, format);
                    }

                case UriComponents.StrongPort:
                    {
                        // Pretty strong port
                        return GetComponents(uri, UriComponents.Port, format);
                    }

                case UriComponents.HostAndPort:
                    {
                        return GetComponents(uri, UriComponents.Host | UriComponents.Port, format);
                    }

                case UriComponents.Host | UriComponents.Port:
                    {
                        return GetComponents(uri, UriComponents.Host, format) + ":" + GetComponents(uri, UriComponents.Port, format);
                    }

                case UriComponents.PathAndQuery:
                    {
                        return GetComponents(uri, UriComponents.Path | UriComponents.KeepDelimiter, format) + GetComponents(uri, UriComponents.Query | UriComponents.KeepDelimiter, format);
                    }
            }
            return "";
        }

        /// <summary>
        /// Splits a query such as "?a=1&amp;b=2" into a=1 and b=2, dropping one leading '?'. Each
        /// pair is cut at '=', and any text after a second '=' is lost. Keys use KeyComparer, so a
        /// repeated name, even one differing only in case or escaping, makes Add throw
        /// ArgumentException. Null or empty input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ParseHeaders(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return new Dictionary<string, string>();
            }
            if (query[0] == '?')
            {
                query = query.Substring(1);
            }
            string[] strs = query.Split(new char[] { '&' });
            Dictionary<string, string> ret = new Dictionary<string, string>(new KeyComparer());
            foreach (string str in strs)
            {
                string[] keyvalue = str.Split(new char[] { '=' });
                ret.Add(keyvalue[0], keyvalue[1]);
            }
            return ret;
        }

        /// <summary>
        /// Works like ParseHeaders for ';'-separated parameters, with the leading ';' optional.
        /// Empty pieces, such as those from ";;", are skipped here, unlike in ParseHeaders.
        /// </summary>
        public static Dictionary<string, string> ParseParameters(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new Dictionary<string, string>();
            }
            if (path[0] == ';')
            {
                path = path.Substring(1);
            }
            string[] strs = path.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> ret = new Dictionary<string, string>(new KeyComparer());
            foreach (string str in strs)
            {
                string[] keyvalue = str.Split(new char[] { '=' });
                ret.Add(keyvalue[0], keyvalue[1]);
            }
            return ret;
        }
    }
}
