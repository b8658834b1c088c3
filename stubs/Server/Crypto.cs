// Part of the stand-in for the back-end server: the cipher shared with the app's Common.Encrypt/Decrypt.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TalreVio.Server
{
    // AES-256-CBC, PKCS7; key = SHA-256 of the key string; Base64 of a random IV followed by the cipher bytes.
    public static class Crypto
    {
        // The key strings the app passes, kept as they are in its code.
        public const string EnvelopeKey = "<encryption-key>";            // src/HttpRequest.cs, the json= envelope
        public const string PasswordKey = "ENCRYPTION_KEY_PLACEHOLDER";  // src/Aid.cs, USERS.PassWord
        public const string TextKey = "DECRYPT_KEY_PLACEHOLDER";         // src/Control/iSelector.cs, SplicingSql GetText

        public static string Encrypt(string text, string key)
        {
            using (var aes = Create(key))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string base64, string key)
        {
            // A '+' that came through a form unencoded arrives as a space.
            byte[] data = Convert.FromBase64String(base64.Trim().Replace(' ', '+'));
            using (var aes = Create(key))
            {
                aes.IV = data.AsSpan(0, 16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }

        static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
