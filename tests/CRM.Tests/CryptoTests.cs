using System.Security.Cryptography;
using System.Text;
using CRM.Helpers;
using Xunit;
using Aes = CRM.Helpers.Aes;

namespace CRM.Tests
{
    /// <summary>The password hash every call carries, and the AES the payment configuration is sent in.</summary>
    public class CryptoTests
    {
        [Fact]
        public void ThePasswordGoesAsLowercaseSha256HexAndNoPasswordAsNull()
        {
            // SHA-256 as 64 lowercase hex characters.
            Assert.Equal("5e8d4429dcf0d91fefd5339ec971b1781d339b12122d5eebe1fdfa6b2e1a61e7", Utils.getHashSha256("password"));
            // Empty and null both give null rather than a hash of empty text.
            Assert.Null(Utils.getHashSha256(""));
            Assert.Null(Utils.getHashSha256(null));
        }

        /// <summary>The key and IV are the last 32 and 16 characters of the password's hash, as the payment screens take them.</summary>
        static Aes ForPassword(string password)
        {
            var hash = Utils.getHashSha256(password);
            // Hex characters are one UTF-8 byte each: 32 characters give a 32-byte key and 16 give
            // a 16-byte IV. The IV is the tail of the same 32 characters as the key.
            return new Aes(Encoding.UTF8.GetBytes(hash.Substring(hash.Length - 32)), Encoding.UTF8.GetBytes(hash.Substring(hash.Length - 16)));
        }

        [Fact]
        public void DataEncryptedWithTheUsersPasswordHashDecryptsAndAnotherPasswordFails()
        {
            var hash = Utils.getHashSha256("secret");
            using var standard = System.Security.Cryptography.Aes.Create();
            standard.Key = Encoding.UTF8.GetBytes(hash.Substring(hash.Length - 32));
            // EncryptCbc pads with PKCS7 by default, which Aes has to match.
            var data = Convert.ToBase64String(standard.EncryptCbc(Encoding.UTF8.GetBytes("[{\"Type\":\"UPI\"}]"), Encoding.UTF8.GetBytes(hash.Substring(hash.Length - 16))));

            Assert.Equal("[{\"Type\":\"UPI\"}]", ForPassword("secret").DecryptFromBase64String(data));
            Assert.Equal(data, ForPassword("secret").EncryptToBase64String("[{\"Type\":\"UPI\"}]"));
            // Sixteen bytes of input are a whole block, so PKCS7 adds a full block: 16 + 16 = 32.
            Assert.Equal(32, ForPassword("secret").EncryptToByte(new string('a', 16)).Length);
            Assert.ThrowsAny<CryptographicException>(() => ForPassword("other").DecryptFromBase64String(data));
        }
    }
}
