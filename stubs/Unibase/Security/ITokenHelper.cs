using System.Threading.Tasks;

namespace Unibase.Security
{
    /// <summary>Stand-in (Unibase platform): encrypts the secrets the parts store (passwords, OTPs).</summary>
    public interface ITokenHelper
    {
        Task<string> EncryptAsync(string plainText);
        Task<string> DecryptAsync(string cipherText);
    }
}
