using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One parameter of a free flight menu item: its kind and its value, both changed in place by the
/// menu. A location parameter holds "x y z ex ey ez" (position and euler angles, see
/// StoreLocation); a vehicle in transport holds its longitude in the cargo bay; an item holds the
/// unlock id of the custom item in use, or nothing.
/// </summary>
[Serializable]
public class FFParam
{
	[SerializeField]
	FFParamType pType;
	[SerializeField]
	string pValue = string.Empty;

	public FFParam()
	{
	}

	public FFParam(FFParamType type, string value = "")
	{
		pType = type;
		pValue = value ?? string.Empty;
	}

	public FFParamType PType
	{
		get { return pType; }
		set { pType = value; }
	}

	public string PValue
	{
		get { return pValue; }
		set { pValue = value ?? string.Empty; }
	}

	public bool HasValue
	{
		get { return !string.IsNullOrEmpty(pValue); }
	}

	public void StoreLocation(FFParamType type, Vector3 position, Vector3 eulerAngles)
	{
		pType = type;
		StoreLocation(position, eulerAngles);
	}

	public void StoreLocation(Vector3 position, Vector3 eulerAngles)
	{
		CultureInfo ci = CultureInfo.InvariantCulture;
		pValue = string.Format(ci, "{0:R} {1:R} {2:R} {3:R} {4:R} {5:R}",
		                       position.x, position.y, position.z, eulerAngles.x, eulerAngles.y, eulerAngles.z);
	}

	/// <summary>
	/// Reads back a location stored by StoreLocation; false (and zero vectors) when the value
	/// holds no location.
	/// </summary>
	public bool TryGetLocation(out Vector3 position, out Vector3 eulerAngles)
	{
		position = Vector3.zero;
		eulerAngles = Vector3.zero;
		if (!HasValue)
		{
			return false;
		}
		string[] parts = pValue.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length < 6)
		{
			return false;
		}
		float[] vals = new float[6];
		for (int i = 0; i < 6; i++)
		{
			if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out vals[i]))
			{
				return false;
			}
		}
		position = new Vector3(vals[0], vals[1], vals[2]);
		eulerAngles = new Vector3(vals[3], vals[4], vals[5]);
		return true;
	}

	/// <summary>
	/// The value read as one number (e.g. the longitude of a vehicle in transport), or defaultVal
	/// when it holds none.
	/// </summary>
	public float GetFloatValue(float defaultVal = 0f)
	{
		return HasValue ? Useful.TryParseFloat(pValue, defaultVal) : defaultVal;
	}
}
