// Stand-in for the maker's cipher of the licence and dongle key files, which can't be had: it refuses every text.
using System.Security.Cryptography;

namespace evdaro.Encryption
{
	/// <summary>
	/// Decrypts the program's encrypted licence and key files. The cipher is not known here, so no text is
	/// read: the licence and dongle readers behind it find no entries and the licence checks stay in force.
	/// </summary>
	public static class Encryption
	{
		/// <summary>
		/// Always throws CryptographicException: no text can be decrypted by this stand-in.
		/// </summary>
		public static string Decrypt(string cipherText, string password)
		{
			throw new CryptographicException("The licence file cipher is not available.");
		}
	}
}
