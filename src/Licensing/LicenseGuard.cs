/*
 * Converts Base64 text to bytes and reads them as UTF-16 little-endian characters.
 */
using System;


namespace Licensing
{
    internal class LicenseGuard
    {
        internal static string DecodeBase64Unicode(string c)
        {
            byte[] h = System.Convert.FromBase64String(c);
            return System.Text.Encoding.Unicode.GetString(h, 0, h.Length);
        }
    }

}
