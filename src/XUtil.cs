using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class XUtil
{
	#region cipher
	// Text ciphers of the request protocol: CBC with PKCS7 padding, key and iv are the UTF-8 bytes
	// of the given strings (AES: 32-byte key, 16-byte iv; DES: 8 bytes each), the cipher text is
	// Base64 of the encrypted UTF-8 text.
	public static string AesCipher(string text, string key, string iv)
	{
		using (Aes alg = Aes.Create())
		{
			return __Cipher(alg, text, key, iv);
		}
	}

	public static string AesDecipher(string text, string key, string iv)
	{
		using (Aes alg = Aes.Create())
		{
			return __Decipher(alg, text, key, iv);
		}
	}

	public static string DesCipher(string text, string key, string iv)
	{
		using (DES alg = DES.Create())
		{
			return __Cipher(alg, text, key, iv);
		}
	}

	public static string DesDecipher(string text, string key, string iv)
	{
		using (DES alg = DES.Create())
		{
			return __Decipher(alg, text, key, iv);
		}
	}

	private static string __Cipher(SymmetricAlgorithm alg, string text, string key, string iv)
	{
		__Setup(alg, key, iv);
		byte[] data = Encoding.UTF8.GetBytes(text);
		using (ICryptoTransform t = alg.CreateEncryptor())
		{
			return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
		}
	}

	private static string __Decipher(SymmetricAlgorithm alg, string text, string key, string iv)
	{
		__Setup(alg, key, iv);
		byte[] data = Convert.FromBase64String(text.Trim());
		using (ICryptoTransform t = alg.CreateDecryptor())
		{
			return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
		}
	}

	private static void __Setup(SymmetricAlgorithm alg, string key, string iv)
	{
		alg.Mode = CipherMode.CBC;
		alg.Padding = PaddingMode.PKCS7;
		alg.Key = Encoding.UTF8.GetBytes(key);
		alg.IV = Encoding.UTF8.GetBytes(iv);
	}
	#endregion

	// Bytes as megabytes with one decimal, e.g. 7340032 gives "7.0M".
	public static string FormatM(int bytes)
	{
		return (bytes / 1048576f).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "M";
	}

	// count different numbers out of 0..n-1 (all n of them when count >= n), drawn with the combat
	// random so that a combat run again with its seed picks the same ones.
	public static int[] RandomSelect(int n, int count)
	{
		int[] all = new int[n];
		for (int i = 0; i < n; i++)
		{
			all[i] = i;
		}
		count = Mathf.Clamp(count, 0, n);
		for (int i = 0; i < count; i++)
		{
			int j = i + Mathf.Min((int)(GlobalManager.combatRandom.value * (n - i)), n - i - 1);
			int tmp = all[i];
			all[i] = all[j];
			all[j] = tmp;
		}
		int[] selected = new int[count];
		Array.Copy(all, selected, count);
		return selected;
	}

	public static void Shuffle(List<JsonTree> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			JsonTree tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	// Shows a numbered debug message in the log, e.g. 200.ToMessage("boss: x").
	public static void ToMessage(this int code, string msg)
	{
		Debug.Log("[" + code + "] " + msg);
	}

	public static void Test()
	{
		string text = "{\"a\":\"\u4e2d\u6587 text\"}";
		string aesKey = "0123456789abcdef0123456789abcdef";
		string aesIv = "0123456789abcdef";
		XSmartBehaviour.Assert(AesDecipher(AesCipher(text, aesKey, aesIv), aesKey, aesIv) == text);
		XSmartBehaviour.Assert(DesDecipher(DesCipher(text, "01234567", "01234567"), "01234567", "01234567") == text);

		int[] selected = RandomSelect(10, 4);
		XSmartBehaviour.Assert(selected.Length == 4);
		XSmartBehaviour.Assert(new HashSet<int>(selected).Count == 4);
		XSmartBehaviour.Assert(RandomSelect(3, 5).Length == 3);
		XSmartBehaviour.Assert(FormatM(7340032) == "7.0M");
	}
}
