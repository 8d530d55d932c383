using System;
using System.Text.RegularExpressions;

namespace LyncPlugin.Sip
{
    class PhoneNumber
    {
        /// <summary>
        /// Check if given phone number is valid. Following regex taken from
        /// http://stackoverflow.com/a/126265/137649 originaly. The only
        /// difference is that asterisk and accented space are allowed as
        /// well.
        /// NOTE: make sure this method is called only with decoded numbers!
        /// </summary>
        /// <param name="number">Phone number</param>
        /// <returns>true if valid</returns>
        internal static bool IsValidPhoneNumber(string number)
        {
            // Null, empty or blank input is rejected before the regex runs, since the pattern
            // could otherwise accept an empty match.
            if (string.IsNullOrWhiteSpace(number))
            {
                return false;
            }
            // The pattern requires at least one digit; "#", "*", whitespace, non-breaking space
            // (\xA0), brackets, a single "+" and dashes may surround it.
            Match match = Regex.Match(number,
@"[\#\d\*\s\xA0\(\)]*\+?\d*?[\d\-\s\xA0\(\)]*\d[\d\-\s\xA0\(\)]*[\#\*]*");
            // Regex.Match only finds some substring, so the match must start at index 0 and cover
            // the whole input for the number to count as valid.
            return (match.Success && match.Index == 0 && match.Length == number.Length);
        }

        /// <summary>
        /// Get user part from sip address. If the resulting string is not a
        /// valid phone number, the address is not a valid phone number. The
        /// method will return an empty string in this case. The method
        /// will return decoded phone numbers.
        /// </summary>
        /// <param name="uriStr">Sip or tel uri</param>
        /// <returns>User information</returns>
        internal static string GetPhoneNumber(string uriStr)
        {
            // This throws UriFormatException for strings Uri cannot parse; callers must handle
            // that.
            Uri uri = new Uri(uriStr.ToString());
            string user = uri.UserInfo;
            // An empty UserInfo falls back to slicing the raw string by hand.
            if (string.IsNullOrWhiteSpace(user))
            {
                // Workaround for uri parser bug, invalid sip uris don't have user field set or event port field... contact address have no port field if port is 5060
                Logger.Warn("Lync.Utils", "Trying uri parsing workaround for: " + uriStr);
                int offset;
                if (uriStr.StartsWith("tel:") || uriStr.StartsWith("sip:"))
                {
                    offset = 4; // sip_
                }
                else if (uriStr.StartsWith("sips:"))
                {
                    offset = 5; // sips_
                }
                else
                {
                    // http://, https_, etc are not handled
                    return string.Empty;
                }
                // The user part ends at the first ';' or '@', e.g. "sip:123@host;transport=tcp"
                // gives end 7 and user "123".
                int end = uriStr.IndexOfAny(new char[] { ';', '@' });
                // A tel URI with neither separator takes the rest of the string, e.g. "tel:+4412"
                // gives "+4412".
                if ((end == -1) && uriStr.StartsWith("tel:"))
                {
                    // RFC 2806: tel number may be the last parameter in tel uri
                    end = uriStr.Length;
                }
                // If no end was found, or it lies at or before the scheme, user stays empty and an
                // empty string is returned.
                if (end > offset)
                {
                    // Parse the string, assume is the user part
                    user = uriStr.Substring(offset, end - offset);
                }
            }
            // The result is decoded, so "%2B44" comes back as "+44"; IsValidPhoneNumber expects
            // input in this form.
            return Uri.UnescapeDataString(user);
        }
    }
}
