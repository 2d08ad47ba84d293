using System.Text.RegularExpressions;

namespace Garlatix
{
    public static class StringExtensions
    {
        /// <summary>
        /// Dotted IPv4: four numbers from 0 to 255.
        /// </summary>
        public static bool IsIpAddressFormat(this string text)
        {
            return text != null && Regex.IsMatch(text, @"^(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
        }

        /// <summary>
        /// The form of an e-mail address: a local part, "@" and a domain with a dot.
        /// </summary>
        public static bool IsEmailFormat(this string text)
        {
            return text != null && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }
    }
}
