/*
 * Wraps AES in CBC mode around one key and IV held per instance, converting UTF-8 strings to
 * ciphertext as raw bytes or base64 and back. Each direction builds a fresh
 * AesCryptoServiceProvider, writes the data through a CryptoStream into a MemoryStream and reads
 * the buffer back. A round trip therefore works only when both sides hold the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CRM.Helpers
{
	public class Aes
	{
		private byte[] Key;
		private byte[] IV;

		/// <summary>
		/// Leaves Key and IV null; the encrypt and decrypt methods pass them to the algorithm as
		/// they are.
		/// </summary>
		public Aes()
		{
		}

		public Aes(string base64key, string base64iv)
		{
			this.Key = Convert.FromBase64String(base64key);
			this.IV = Convert.FromBase64String(base64iv);
		}

		public Aes(byte[] key, byte[] iv)
		{
			this.Key = key;
			this.IV = iv;
		}

		public string Decrypt(byte[] cipher)
		{
   			string plaintext = null;
   			using (var aesAlg = new AesCryptoServiceProvider())
			{
				// AES needs a 16, 24 or 32 byte key and a 16 byte IV.
				aesAlg.Key = this.Key;
				aesAlg.IV = this.IV;
				aesAlg.Mode = CipherMode.CBC;
              
			   using (MemoryStream ms = new MemoryStream())
			   {
				   using (CryptoStream cs = new CryptoStream(ms, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
				   {
					   cs.Write(cipher, 0, cipher.Length);
					   // Closing flushes the final block and strips the padding before ms is read;
					   // reading the buffer first would lose the last bytes.
					   cs.Close();
				   }
				   plaintext = Encoding.UTF8.GetString(ms.ToArray());
				   ms.Close();

				   return plaintext;
			   }				
			}
		}

		public string DecryptFromBase64String(string base64cipher)
		{
			return this.Decrypt(Convert.FromBase64String(base64cipher));
		}

		public byte[] EncryptToByte(string plain)
		{
			byte[] encrypted;
			byte[] toEncrypt = Encoding.UTF8.GetBytes(plain);

			using (var aesAlg = new AesCryptoServiceProvider())
			{
				aesAlg.Key = this.Key;
				aesAlg.IV = this.IV;
				aesAlg.Mode = CipherMode.CBC;

				using (MemoryStream ms = new MemoryStream())
				{
					using (CryptoStream cs = new CryptoStream(ms, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
					{
						// With the default PKCS7 padding, a 5-byte plaintext becomes one 16-byte
						// block, which EncryptToBase64String shows as 24 base64 characters.
						cs.Write(toEncrypt, 0, toEncrypt.Length);
						cs.Close();
					}
					encrypted = ms.ToArray();
					ms.Close();

					return encrypted;
				}
			}
		}

		/// <summary>
		/// Encrypts a plaint text string and returns an encrypted string in base64.
		/// </summary>
		/// <returns>The encrypted text string in base64.</returns>
		/// <param name="plain">Plain text string.</param>
		public string EncryptToBase64String(string plain)
		{
			return Convert.ToBase64String(this.EncryptToByte(plain));
		}

		/// <summary>
		/// Gets the key.
		/// </summary>
		/// <returns>The key.</returns>
		public string GetKey()
		{
			return Convert.ToBase64String(this.Key);
		}

		/// <summary>
		/// Gets the IV.
		/// </summary>
		/// <returns>The IV.</returns>
		public string GetIV()
		{
			return Convert.ToBase64String(this.IV);
		}

		public override string ToString()
		{
			return "KEY:" + this.GetKey() + System.Environment.NewLine + "IV:" + this.GetIV();
		}
	}
}
