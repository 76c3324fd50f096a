/*
 * Returns the MD5 digest of a string as uppercase hex: the text is encoded as ASCII, hashed to 16
 * bytes, and each byte is written as two digits, so 10 becomes "0A" and the result has 32
 * characters.
 */
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace belmevel.Internal {
	/// <summary>
	/// Class with utility methods relating to MD5.
	/// </summary>
	public class MD5Util {

		public MD5Util() {
		}

		public static string GenerateMD5Hash(string fromVal) {
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] ret = md5.ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(fromVal));
			return ByteArrayToString(ret);
		}

		private static string ByteArrayToString(byte[] arrInput) {
			int i;
			StringBuilder sOutput = new StringBuilder(arrInput.Length);
			for (i = 0; i < arrInput.Length; i++) {
				sOutput.Append(arrInput[i].ToString("X2"));
			}
			return sOutput.ToString();
		}
	}
}
