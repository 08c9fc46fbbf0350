using System;
using System.Text;

/// <summary>
/// Keyed encoding of save records and server overlays: the UTF-8 text is mixed with the key's bytes
/// and written as Base64, so the result is plain text that PlayerPrefs can hold.
/// </summary>
public static class DordaZoCrypto
{
	public static string Encrypt(string plain, string key)
	{
		return Convert.ToBase64String(Mix(Encoding.UTF8.GetBytes(plain), key));
	}

	/// <summary>
	/// Damaged input gives an empty text; a wrong key gives text the JSON decoder rejects.
	/// </summary>
	public static string Decrypt(string cipher, string key)
	{
		try
		{
			return Encoding.UTF8.GetString(Mix(Convert.FromBase64String(cipher), key));
		}
		catch (FormatException)
		{
			return "";
		}
	}

	static byte[] Mix(byte[] data, string key)
	{
		byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? "");
		if (keyBytes.Length == 0)
			return data;
		for (int ii = 0; ii < data.Length; ++ii)
			data[ii] ^= keyBytes[ii % keyBytes.Length];
		return data;
	}
}
