/*
 * Turns a custom-scheme URL into a CustomUrlInfo describing a register or open request.
 * AnalyzeCustomUrl classifies the path with GetUrlPath, splits the text after the '?' into
 * key/value pairs with TryParseQuery, then passes them to TryAnalyzeRegister or TryAnalyzeOpen.
 * Those two look up a LoginData in LoginDataManager.Instance by IP address or host name, or build
 * a new one. Each failed step makes AnalyzeCustomUrl return null rather than a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.BRARETECManagerPlus
{
    public static class CustomUrlHelper
    {
        /// <summary>
        /// Must match as an exact prefix; everything after it is treated as path and query.
        /// </summary>
        private const string URL_SCHEME = "braretec-plus://amcplus.example/";

        private const string PATH_REGISTER = "register";
        private const string PATH_OPEN = "open";

        private const string QUERY_HOST = "host";
        private const string QUERY_PORT = "port";
        private const string QUERY_TOKEN = "token";
        private const string QUERY_SSL = "ssl";
        private const string QUERY_URL = "url";

        static UrlPath GetUrlPath(string customURL)
        {
            DebugLog.Output("GetURLPath {0}", customURL);

            if (customURL.StartsWith(URL_SCHEME))
            {
                var pathAndQuery = customURL.Substring(URL_SCHEME.Length, customURL.Length - URL_SCHEME.Length);

                DebugLog.Output("Path and query {0}", pathAndQuery);

                var parts = pathAndQuery.Split('?');

                DebugLog.Output("Split count {0}", parts.Count());

                if (parts.Count() == 2)
                {
                    DebugLog.Output("Split[0] = {0}", parts[0]);

                    if (string.Compare(parts[0], PATH_REGISTER) == 0)
                    {
                        return UrlPath.Register;
                    }
                    else if (string.Compare(parts[0], PATH_OPEN) == 0)
                    {
                        return UrlPath.Open;
                    }
                }
            }
            return UrlPath.Unknown;
        }

        /// <summary>
        /// Pairs are split on '&amp;' and then '='. A pair without exactly one '=', such as "flag"
        /// or "a=b=c", is skipped silently. A repeated key makes Dictionary.Add throw. Values are
        /// kept escaped. True can come back with an empty dictionary.
        /// </summary>
        private static bool TryParseQuery(string query, out Dictionary<string, string> parameter)
        {
            parameter = null;

            if (string.IsNullOrEmpty(query))
            {
                return false;
            }

            var pairs = query.Split('&');

            if (pairs != null && pairs.Length > 0)
            {
                parameter = new Dictionary<string, string>();

                foreach (var item in pairs)
                {
                    var keyAndValue = item.Split('=');

                    if (keyAndValue != null && keyAndValue.Length == 2)
                    {
                        parameter.Add(keyAndValue[0], keyAndValue[1]);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both host and port are required; ssl and token are optional.
        /// </summary>
        private static bool TryAnalyzeRegister(Dictionary<string, string> parameter, out LoginData login)
        {
            login = null;

            if (parameter == null || 
                !parameter.TryGetValue(QUERY_HOST, out string host) || 
                !parameter.TryGetValue(QUERY_PORT, out string port))
            {
                return false;
            }

            var loginDataList = LoginDataManager.Instance.LoginDataList;

            // Hosts in IP format are matched against IPAddress, others against HostName. When
            // nothing matches, a new LoginData gets the host in the matching constructor slot.
            if (host.IsIpAddressFormat())
            {
                login = loginDataList.FirstOrDefault(data => data.IPAddress == host) ?? new LoginData(null, host, port, null, null);
            }
            else
            {
                login = loginDataList.FirstOrDefault(data => data.HostName == host) ?? new LoginData(host, null, port, null, null);
                login.HostName = host;
            }

            // An ssl value that is not "true" or "false" leaves UseSsl as it was.
            if (parameter.ContainsKey(QUERY_SSL) && bool.TryParse(parameter[QUERY_SSL], out bool ssl))
            {
                login.UseSsl = ssl;
            }

            if (parameter.ContainsKey(QUERY_TOKEN))
            {
                login.Token = parameter[QUERY_TOKEN];
            }

            return true;
        }

        /// <summary>
        /// Unlike register, this needs url instead of port, and a newly built LoginData has no
        /// port.
        /// </summary>
        private static bool TryAnalyzeOpen(Dictionary<string, string> parameter, out LoginData login, out string returnUrl)
        {
            login = null;
            returnUrl = null;

            if (parameter == null ||
                !parameter.TryGetValue(QUERY_HOST, out string host) ||
                !parameter.TryGetValue(QUERY_URL, out string url))
            {
                return false;
            }

            var loginDataList = LoginDataManager.Instance.LoginDataList;

            if (host.IsIpAddressFormat())
            {
                login = loginDataList.FirstOrDefault(data => data.IPAddress == host) ?? new LoginData(null, host, null, null, null);
            }
            else
            {
                login = loginDataList.FirstOrDefault(data => data.HostName == host) ?? new LoginData(host, null, null, null, null);
                login.HostName = host;
            }

            // Only the url value is unescaped, so "%2Fhome" becomes "/home"; host is used as
            // written.
            returnUrl = Uri.UnescapeDataString(url);

            return true;
        }

        public static CustomUrlInfo AnalyzeCustomUrl(string customUrl)
        {
            var urlPath = GetUrlPath(customUrl);

            if (urlPath == UrlPath.Unknown)
            {
                return null;
            }

            // GetUrlPath has already required exactly one '?', so this takes the whole query.
            if (!TryParseQuery(customUrl.Substring(customUrl.IndexOf('?') + 1), out Dictionary<string, string> parameter))
            {
                return null;
            }

            CustomUrlInfo customUrlInfo = new CustomUrlInfo()
            {
                UrlPathType = urlPath,
            };

            LoginData login = null;

            // No default case is needed because Unknown returned null above.
            switch (urlPath)
            {
                case UrlPath.Register:
                    if (!TryAnalyzeRegister(parameter, out login))
                    {
                        return null;
                    }
                    break;
                case UrlPath.Open:
                    if (!TryAnalyzeOpen(parameter, out login, out string returnUrl))
                    {
                        return null;
                    }
                    customUrlInfo.ReturnUrl = returnUrl;
                    break;
            }

            customUrlInfo.Login = login;

            return customUrlInfo;
        }

    }
}
