/*
 * Holds the connection details for one server login and builds URLs from them. Each URL is first
 * composed as an http string from IPAddress and PortNumber, then passed through ApplyScheme, which
 * switches it to https when UseSsl is set. Instances are serializable except for Token, which is
 * left out. Two logins count as equal when their Ids match, or when both address and port match.
 */
using System;

namespace Garlatix.BRARETECManagerPlus
{
    [Serializable]
    public class LoginData
    {
        /// <summary>
        /// Placeholders are {0} address, {1} port, {2} user id and {3} password. The second format
        /// adds {4}, which is appended right after "%2FBraretec", the escaped form of "/Braretec".
        /// </summary>
        public const string AutoLoginFormat = @"http://{0}:{1}/Braretec/User/AutoLogin?UserId={2}&Password={3}";
        public const string AutoLoginAutoMoveFormat = @"http://{0}:{1}/Braretec/User/AutoLogin?UserId={2}&Password={3}&ReturnUrl=%2FBraretec{4}";

        private string _id;
        public string Id { get { return _id; } set { _id = value; } }

        private string _displayName;
        public string DisplayName { get { return _displayName; } set { _displayName = value; } }

        private string _hostName;
        public string HostName { get { return _hostName; } set { _hostName = value; } }

        private string _iPAddress;
        public string IPAddress { get { return _iPAddress; } set { _iPAddress = value; } }

        private string _portNumber;
        public string PortNumber { get { return _portNumber; } set { _portNumber = value; } }

        private string _userId;
        public string UserId { get { return _userId; } set { _userId = value; } }

        private string _password;
        public string Password { get { return _password; } set { _password = value; } }

        private bool _useSsl;
        public bool UseSsl { get { return _useSsl; } set { _useSsl = value; } }

        /// <summary>
        /// Because this field is excluded from serialization, a deserialized instance has a null
        /// Token.
        /// </summary>
        [NonSerialized]
        private string _token;
        public string Token { get { return _token; } set { _token = value; } }

        public LoginData(string displayName, string ipAddress, string portNumber, string userId, string password)
        {
            Id = Guid.NewGuid().ToString();
            DisplayName = displayName;
            IPAddress = ipAddress;
            PortNumber = portNumber;
            UserId = userId;
            Password = password;
            UseSsl = false;
        }

        /// <summary>
        /// Every instance gets a fresh GUID Id, so two defaults made this way differ by Id. They
        /// still compare equal, because both have "" as address and port.
        /// </summary>
        public LoginData()
        {
            Id = Guid.NewGuid().ToString();
            DisplayName = "";
            IPAddress = "";
            PortNumber = "";
            UserId = "";
            Password = "";
            UseSsl = false;
        }

        public string CreateAutoLoginUrl(string returnUrl)
        {
            // A null value becomes an empty string. Escaping keeps characters such as & or = from
            // breaking the query; for example, "a&b" becomes "a%26b".
            var userId = Uri.EscapeDataString(UserId ?? "");
            var password = Uri.EscapeDataString(Password ?? "");

            if (string.IsNullOrEmpty(returnUrl))
            {
                return ApplyScheme(string.Format(AutoLoginFormat, IPAddress, PortNumber, userId, password));
            }

            // A leading slash is ensured. For example, "Home/Index" becomes "/Home/Index", which
            // escapes to "%2FHome%2FIndex" and yields ReturnUrl=%2FBraretec%2FHome%2FIndex.
            if (!returnUrl.StartsWith(@"/"))
            {
                returnUrl = @"/" + returnUrl;
            }

            var returnPath = Uri.EscapeDataString(returnUrl);

            return ApplyScheme(string.Format(AutoLoginAutoMoveFormat, IPAddress, PortNumber, userId, password, returnPath));
        }

        public string CreateDefaultUrl()
        {
            return ApplyScheme(string.Format("http://{0}:{1}/Braretec", IPAddress, PortNumber));
        }

        public string CreateUrl(string contentUrl)
        {
            // contentUrl is inserted after "/Braretec/" as given, without escaping.
            return ApplyScheme(string.Format("http://{0}:{1}/Braretec/{2}", IPAddress, PortNumber, contentUrl));
        }

        public string GetDomainAddress()
        {
            return ApplyScheme(string.Format("http://{0}:{1}", IPAddress, PortNumber));
        }

        private string ApplyScheme(string url)
        {
            var httpPrefix = Uri.UriSchemeHttp + Uri.SchemeDelimiter;
            if (UseSsl && url.StartsWith(httpPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return Uri.UriSchemeHttps + Uri.SchemeDelimiter + url.Substring(httpPrefix.Length);
            }
            return url;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // A matching Id decides equality first. string.Compare returns 0 when both Ids are
            // null.
            if (string.Compare(Id, ((LoginData)obj).Id) == 0)
            {
                return true;
            }

            // As a fallback, the same address and port count as equal even when the Ids differ.
            if (string.Compare(IPAddress, ((LoginData)obj).IPAddress) == 0 && string.Compare(PortNumber, ((LoginData)obj).PortNumber) == 0)
            {
                return true;
            }
            return false;
        }

        // == 演算子のオーバーロード
        public static bool operator ==(LoginData a, LoginData b)
        {
            // This covers both arguments being null and both being the same instance. The casts to
            // object below use reference comparison, so the overloaded operator is not called
            // recursively.
            if (object.ReferenceEquals(a, b)) return true;

            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        // != 演算子のオーバーロード
        public static bool operator !=(LoginData a, LoginData b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // Only the address and port, which Equals compares, so logins equal by them hash alike.
            return IPAddress.GetHashCode() + PortNumber.GetHashCode();
        }
    }
}
