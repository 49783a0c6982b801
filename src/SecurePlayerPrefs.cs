/*
 * Stores ints and floats in PlayerPrefs under MD5-hashed key names, next to a companion entry
 * holding the MD5 of the key, the value and a fixed secret. Reads recompute that hash and return
 * the caller's default if the stored hash is missing or differs, so an edited or unset entry reads
 * as the default. Save only flushes PlayerPrefs.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public static class SecurePlayerPrefs
{
    private const string Secret = "YOUR_SECRET_HERE";

	/// <summary>
	/// Returns the MD5 of the UTF-8 bytes as 32 uppercase hex characters.
	/// </summary>
	public static string CalculateMD5Hash(string input)
	{
	    var inputBytes = Encoding.UTF8.GetBytes(input);
	    var hash = MD5.Create().ComputeHash(inputBytes);
	    
	    var sb = new StringBuilder();
	    
	    for (int i = 0; i < hash.Length; i++)
	    {
	        sb.Append(hash[i].ToString("X2"));
	    }
	    
	    return sb.ToString();
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(CalculateMD5Hash(key), value);
		PlayerPrefs.SetString(CalculateMD5Hash(key + "Hash"), CalculateMD5Hash(key + value + Secret));
	}

	public static int GetInt(string key, int defaultValue)
	{
		int value = PlayerPrefs.GetInt(CalculateMD5Hash(key), defaultValue);
		
		var checkHash = CalculateMD5Hash(key + value + Secret);
	
		// A missing companion entry reads as the empty string, which never matches a hex hash.
		if(PlayerPrefs.GetString(CalculateMD5Hash(key + "Hash"), string.Empty) != checkHash)
		{
			return defaultValue;
		}
		
		return value;
	}
	
	
    public static void SetFloat(string key, float value)                  
    {
		PlayerPrefs.SetFloat(CalculateMD5Hash(key), value);
		PlayerPrefs.SetString(CalculateMD5Hash(key + "Hash"), CalculateMD5Hash(key + value + Secret));
    }

    public static float GetFloat(string key, float defaultValue)
    {
		float value = PlayerPrefs.GetFloat(CalculateMD5Hash(key), defaultValue);
		
		var checkHash = CalculateMD5Hash(key + value + Secret);
	
		if(PlayerPrefs.GetString(CalculateMD5Hash(key + "Hash"), string.Empty) != checkHash)
		{
			return defaultValue;
		}
		
		return value;
    }


    public static void Save()
    {
        PlayerPrefs.Save();
    }
}
