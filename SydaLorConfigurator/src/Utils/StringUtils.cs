/*
 * Turns SecureString passwords into plain text for storing or comparing. SecureStringToString
 * encrypts the copied text with BrilaVan's AES routine, keyed by the email. AreEqualSecureStrings
 * compares two copied texts by value. Both go through ToPlainString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SydaLorConfigurator.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The password as it is stored: encrypted with the email as key, which BrilaVan's
        /// DecryptStringAES turns back.
        /// </summary>
        public static string SecureStringToString(SecureString value, string email)
        {
            return BrilaVan.Utils.StringUtils.EncryptStringAES(ToPlainString(value), email);
        }

        public static bool AreEqualSecureStrings(SecureString first, SecureString second)
        {
            return ToPlainString(first) == ToPlainString(second);
        }

        private static string ToPlainString(SecureString value)
        {
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                // Zeroes and frees the unmanaged copy even when reading it throws.
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }
    }
}
