using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BrilaVan.Utils
{
    public static class StringUtils
    {
        private const string DEFAULT_SERVER_URL = "http://localhost:3000";
        private const string WAVE2CLOUD_FOLDER = "Wave2Cloud";

        /// <summary>
        /// The server's base address: SERVER_URL, else http://localhost:3000.
        /// </summary>
        public static string ServerUrl()
        {
            string url = Environment.GetEnvironmentVariable("SERVER_URL");
            return string.IsNullOrEmpty(url) ? DEFAULT_SERVER_URL : url.TrimEnd('/');
        }

        /// <summary>
        /// The folder of configs.json and of the listener's files: WAVE2CLOUD_DATA_PATH, else a Wave2Cloud
        /// folder under the common application data, made when missing.
        /// </summary>
        public static string Wave2CloudDataPath()
        {
            string path = Environment.GetEnvironmentVariable("WAVE2CLOUD_DATA_PATH");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), WAVE2CLOUD_FOLDER);
            }
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The stored password: AES with a key made from the email, the IV before the cipher text, in Base64.
        /// </summary>
        public static string EncryptStringAES(string plainText, string email)
        {
            using (Aes aes = CreateAes(email))
            using (var output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var encryptor = aes.CreateEncryptor())
                using (var crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Turns EncryptStringAES's text back into the password.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string email)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes(email))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                using (var crypto = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes(string email)
        {
            Aes aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(email));
            }
            return aes;
        }
    }
}
