// Encryption: password-based decryption of text files (AES-256-CBC with HMAC-SHA256, keys from PBKDF2), as base64 text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace evdaro.Encryption
{
	/// <summary>
	/// Decrypts text written in this layout, base64-encoded as a whole:
	/// salt (16 bytes) | IV (16 bytes) | AES-256-CBC cipher text with PKCS7 padding | HMAC-SHA256 (32 bytes) over
	/// everything before it. The AES key and the HMAC key are the first and second 32 bytes that PBKDF2
	/// (Rfc2898DeriveBytes, HMAC-SHA256, 10000 iterations) derives from the password and the salt. The plain text is UTF-8.
	/// </summary>
	public static class Encryption
	{
		const int SaltSize = 16, IvSize = 16, MacSize = 32, KeySize = 32, Iterations = 10000;

		/// <summary>
		/// Returns the plain text. Throws CryptographicException when the password is wrong or the data is damaged
		/// (the HMAC does not match), FormatException when the text is no base64, ArgumentNullException for null.
		/// </summary>
		public static string Decrypt(string cipherText, string password)
		{
			if (cipherText == null)
				throw new ArgumentNullException(nameof(cipherText));
			if (password == null)
				throw new ArgumentNullException(nameof(password));

			byte[] data = Convert.FromBase64String(cipherText.Trim());
			int bodyLength = data.Length - SaltSize - IvSize - MacSize;
			if (bodyLength <= 0 || bodyLength % 16 != 0)
				throw new CryptographicException("The encrypted data is incomplete.");

			var salt = new byte[SaltSize];
			Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
			byte[] keys;
			using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
				keys = derive.GetBytes(2 * KeySize);
			var aesKey = new byte[KeySize];
			var macKey = new byte[KeySize];
			Buffer.BlockCopy(keys, 0, aesKey, 0, KeySize);
			Buffer.BlockCopy(keys, KeySize, macKey, 0, KeySize);

			byte[] mac;
			using (var hmac = new HMACSHA256(macKey))
				mac = hmac.ComputeHash(data, 0, data.Length - MacSize);
			int difference = 0;
			for (int i = 0; i < MacSize; i++)
				difference |= mac[i] ^ data[data.Length - MacSize + i];
			if (difference != 0)
				throw new CryptographicException("Wrong password or damaged data.");

			var iv = new byte[IvSize];
			Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);
			using (Aes aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				using (ICryptoTransform decryptor = aes.CreateDecryptor(aesKey, iv))
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, SaltSize + IvSize, bodyLength));
			}
		}
	}
}
