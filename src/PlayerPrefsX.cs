using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// PlayerPrefs for arrays: an int array is kept as one string of comma separated values.
/// </summary>
public static class PlayerPrefsX
{
	/// <summary>
	/// The stored array, or an empty one when the key is absent. Values that don't parse are
	/// skipped.
	/// </summary>
	public static int[] GetIntArray(string key)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			return new int[0];
		}
		string[] parts = PlayerPrefs.GetString(key, string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		ArrayR<int> values = new ArrayR<int>(0, Math.Max(1, parts.Length));
		foreach (string part in parts)
		{
			int val;
			if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
			{
				values.Add(val);
			}
		}
		return values.GetDataCopy();
	}

	public static void SetIntArray(string key, int[] values)
	{
		if (values == null)
		{
			values = new int[0];
		}
		string[] parts = new string[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			parts[i] = values[i].ToString(CultureInfo.InvariantCulture);
		}
		PlayerPrefs.SetString(key, string.Join(",", parts));
	}
}
