/*
 * Static checks that wizard panels run on raw text input: integers with optional inclusive bounds,
 * longs, IP addresses, netmasks, hostnames and storage repository names. The netmask pattern is
 * compiled once in the static constructor and shared by every call.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace VSC.Wizard.Common
{
    class Validators
    {
        private static Regex regIsNetmask;

        static Validators()
        {
            string netmaskNumberRegCheck = "(255|254|252|248|240|224|192|128|0+)";
            regIsNetmask = new Regex("^" + netmaskNumberRegCheck + "\\." + netmaskNumberRegCheck + "\\." + netmaskNumberRegCheck + "\\." + netmaskNumberRegCheck + "$");
        }
        /// <summary>
        /// Null or empty returns false; min and max are inclusive and each is skipped when null,
        /// e.g. "128" passes with min 128 and "4097" fails with max 4096; text that is not an int
        /// fails.
        /// </summary>
        public static bool IsIntInRange(string str, int? min = null, int? max = null)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            int result;
            if (int.TryParse(str, out result))
            {
                if (min != null && result < min)
                {
                    return false;
                }
                if (max != null && result > max)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool IsInt(string str)
        {
            return IsIntInRange(str);
        }

        public static bool IsIntAtLeast(string str, int min)
        {
            return IsIntInRange(str, min);
        }

        public static bool IsLong(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            long result;
            return long.TryParse(str, out result);
        }

        public static bool IsIpAddress(string str)
        {
            // Only IPv4 or IPv6 results count, so a DNS name fails here but passes IsHostname.
            UriHostNameType uriType = Uri.CheckHostName(str);
            return uriType == UriHostNameType.IPv4 || uriType == UriHostNameType.IPv6;
        }

        public static bool IsIpAddressNonLoopback(string str)
        {
            IPAddress parsedAddress;
            if (!IPAddress.TryParse(str, out parsedAddress))
            {
                return false;
            }
            return !IPAddress.IsLoopback(parsedAddress);
        }

        public static bool IsNetmask(string str)
        {
            return (regIsNetmask.IsMatch(str));
        }

        public static bool IsHostname(string str)
        {
            return (Uri.CheckHostName(str) != UriHostNameType.Unknown);
        }

        public static bool IsNullOrEmpty(string str)
        {
            // Whitespace-only text counts as empty here, unlike string.IsNullOrEmpty.
            return str == null || str.Trim().Length == 0;
        }

        public static bool ContainsSpace(string str)
        {
            return str.Contains(" ");
        }

        /// <summary>
        /// Checks if the given storage repository name is a valid name
        /// </summary>
        /// <param name="sr">storage repository name to check</param>
        /// <returns>true if storage repository name is valid, false otherwise</returns>
        public static bool IsValidStorageRepositoryName(string sr)
        {
            // The name must start with a letter or underscore followed by letters, digits or
            // underscores, e.g. "sr_1" passes and "1sr" fails; the null check comes first, so a
            // null name returns false.
            Regex regex = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");
            return !IsNullOrEmpty(sr) && !ContainsSpace(sr) && regex.IsMatch(sr);
        }
    }
}
