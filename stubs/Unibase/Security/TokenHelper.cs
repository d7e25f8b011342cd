using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Unibase.Configurations;

namespace Unibase.Security
{
    /// <summary>Stand-in (Unibase platform): AES-256 (CBC, a random IV before the cipher text, Base64)
    /// under a key derived from the "tokenkey" setting.</summary>
    public class TokenHelper : ITokenHelper
    {
        /// <summary>
        /// Each call draws a new IV, so equal texts need not encrypt alike; decryption takes the
        /// first 16 bytes as the IV.
        /// </summary>
        private static byte[] Key() =>
            SHA256.HashData(Encoding.UTF8.GetBytes(ConfigurationRegistry.Configuration["tokenkey"] ?? "galmelio-token-key"));

        public Task<string> EncryptAsync(string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = Key();
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText ?? ""), aes.IV);
            var all = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(all, 0);
            cipher.CopyTo(all, aes.IV.Length);
            return Task.FromResult(Convert.ToBase64String(all));
        }

        public Task<string> DecryptAsync(string cipherText)
        {
            var all = Convert.FromBase64String(cipherText ?? "");
            using var aes = Aes.Create();
            aes.Key = Key();
            var iv = all.AsSpan(0, 16).ToArray();
            var plain = aes.DecryptCbc(all.AsSpan(16).ToArray(), iv);
            return Task.FromResult(Encoding.UTF8.GetString(plain));
        }
    }
}
