/*
 * Keeps the game's saved values in PlayerPrefs. Keys added by InitEncryptionField are written as
 * XOR-masked Base64 text by SetString and read back by GetString. GetInt, SetInt, GetLong, SetLong
 * and the int-array pair all route such keys through that string path. The key set is static state
 * shared by every call, so it must be filled before those keys are first read or written;
 * otherwise values go in plain, and text that was already encoded comes back undecoded. Floats are
 * always stored plain, and Save flushes PlayerPrefs to disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's save store over PlayerPrefs. The keys named by InitEncryptionField are stored
/// encoded, so a reader of the save file does not see their plain values.
/// </summary>
public static class DB
{
    /// <summary>
    /// The set ignores duplicate keys. Adding a key later does not re-encode a value that is
    /// already stored plain under it.
    /// </summary>
    private static readonly HashSet<string> s_encryptedKeys = new HashSet<string>();
    private static readonly byte[] s_mask = Encoding.UTF8.GetBytes("Match3SaveMask");

    public static void InitEncryptionField(string[] keys)
    {
        foreach (var key in keys)
        {
            s_encryptedKeys.Add(key);
        }
    }

    /// <summary>
    /// Called after an upload to the cloud. No changed-since-upload flag is kept here, so there is
    /// nothing to clear.
    /// </summary>
    public static void ClearCoreResourceChange()
    {
    }

    private static string Encode(string key, string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        for (int i = 0; i < bytes.Length; i++)
        {
            // The mask byte plus the key length wraps when cast to byte: a mask byte of 250 with a
            // 10-letter key gives 260, which becomes 4. The mask repeats every s_mask.Length
            // bytes. Decode applies the same XOR, which restores each byte.
            bytes[i] ^= (byte)(s_mask[i % s_mask.Length] + key.Length);
        }
        return Convert.ToBase64String(bytes);
    }

    private static string Decode(string key, string value)
    {
        try
        {
            // Text that is not valid Base64 throws FormatException here. The catch turns that into
            // null, so GetString returns the caller's default instead.
            var bytes = Convert.FromBase64String(value);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= (byte)(s_mask[i % s_mask.Length] + key.Length);
            }
            return Encoding.UTF8.GetString(bytes);
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private static bool IsEncrypted(string key)
    {
        return s_encryptedKeys.Contains(key);
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public static string GetString(string key, string defaultValue = "")
    {
        // An absent key returns the caller's default. GetInt and GetLong pass null as that
        // default, and null fails their parse.
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        if (IsEncrypted(key))
        {
            return Decode(key, PlayerPrefs.GetString(key)) ?? defaultValue;
        }
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        if (IsEncrypted(key))
        {
            // A null value is stored as an empty string. It encodes to empty Base64 and decodes
            // back to an empty string.
            PlayerPrefs.SetString(key, Encode(key, value ?? string.Empty));
            return;
        }
        PlayerPrefs.SetString(key, value);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        if (IsEncrypted(key))
        {
            int value;
            // Encoded ints are kept as decimal text. A missing or undecodable key gives null,
            // which TryParse rejects, so defaultValue comes back.
            return int.TryParse(GetString(key, null), out value) ? value : defaultValue;
        }
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        if (IsEncrypted(key))
        {
            SetString(key, value.ToString());
            return;
        }
        PlayerPrefs.SetInt(key, value);
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        // Floats skip IsEncrypted, so they are stored plain even for keys in the encoded set.
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static long GetLong(string key, long defaultValue = 0L)
    {
        long value;
        // Longs are always stored as text, encoded only if the key is in the set. A missing or
        // non-numeric value gives defaultValue.
        return long.TryParse(GetString(key, null), out value) ? value : defaultValue;
    }

    public static void SetLong(string key, long value)
    {
        SetString(key, value.ToString());
    }

    /// <summary>An int array stored as one comma-separated string, padded with the default to length.</summary>
    public static int[] GetIntArray(string key, int defaultValue, int length)
    {
        // Example: stored "3,x,7" with default 0 and length 4 gives [3,0,7,0]. Parts that fail to
        // parse keep the default, and parts past length are dropped. A negative length makes
        // Enumerable.Repeat throw.
        var result = Enumerable.Repeat(defaultValue, length).ToArray();
        var stored = GetString(key, string.Empty);
        if (!string.IsNullOrEmpty(stored))
        {
            var parts = stored.Split(',');
            for (int i = 0; i < parts.Length && i < length; i++)
            {
                int value;
                if (int.TryParse(parts[i], out value))
                {
                    result[i] = value;
                }
            }
        }
        return result;
    }

    public static void SetIntArray(string key, int[] values)
    {
        // Written as "1,2,3" for [1,2,3], which GetIntArray splits again.
        SetString(key, string.Join(",", values));
    }
}
