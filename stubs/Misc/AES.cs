// Stands in for Common.Cryptography.AES (the save files' cipher): AES with a key derived from the key text
// (SHA-256), a random IV put before the cipher text, all as Base64 text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cryptography
{
	public static class AES
	{
		static Aes create(string key) {
			Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			return aes;
		}

		public static string Encrypt(string plainText, string key) {
			using (Aes aes = create(key)) {
				byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
				byte[] all = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(all, 0);
				cipher.CopyTo(all, aes.IV.Length);
				return Convert.ToBase64String(all);
			}
		}

		public static string Decrypt(string cipherText, string key) {
			byte[] all = Convert.FromBase64String(cipherText);
			using (Aes aes = create(key)) {
				int n = aes.BlockSize / 8;
				byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(all, n, all.Length - n), new ReadOnlySpan<byte>(all, 0, n));
				return Encoding.UTF8.GetString(plain);
			}
		}
	}
}
