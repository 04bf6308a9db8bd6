/*
 * Hashes a string's UTF-8 bytes with MD5, returning 32 lowercase hex digits.
 */
using System;
using System.Text;

public class MD5 {
	public static string Md5Sum(string strToEncrypt) {
		byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(strToEncrypt));
		return Convert.ToHexStringLower(hash);
	}
}
