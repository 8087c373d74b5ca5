/*
 * Round-trips text through Windows DPAPI for the current user: Encrypt protects the UTF-16 bytes
 * and returns them as Base64, and Decrypt undoes each step in reverse.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Plugin
{
    class Crypto
    {
        public static string Encrypt(string str)
        {
            byte[] data = Encoding.Unicode.GetBytes(str);
            byte[] salt = Encoding.Unicode.GetBytes("GarsazaSalt");
            return Convert.ToBase64String(ProtectedData.Protect(data, salt, DataProtectionScope.CurrentUser));
        }

        public static string Decrypt(string str)
        {
            byte[] readData = Convert.FromBase64String(str);
            byte[] salt = Encoding.Unicode.GetBytes("GarsazaSalt");
            // Throws a CryptographicException when the data was protected under another Windows
            // account or with different entropy bytes.
            byte[] data = ProtectedData.Unprotect(readData, salt, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(data);
        }
    }
}
