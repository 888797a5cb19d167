using UnityEngine;
using System.Text;

/// <summary>
/// One camera view of an object: the follow cameras sit Distance behind and Height above this
/// transform and look along it. Its flavour names the view (the player orders the flavours in the
/// settings), its category marks the views of a special mode (interior, aiming, cargo).
/// </summary>
public class CamPivot : MonoBehaviour
{
	public enum Flavour
	{
		Forward_Floating,
		AttackPrimaryA,
		Cockpit_Captain,
		Cockpit_Close_Captain,
		Cockpit_Copilot,
		Cockpit_Close_Copilot,
		Cockpit_Center,
		Cockpit_Instruments,
		Cargo_Load,
		Invalid = 255
	}

	public enum Category
	{
		Undefined,
		Interior,
		GunshipAim,
		ArtilleryAim,
		Weapon,
		CargoTransfer
	}


	public Flavour Flavo = Flavour.Forward_Floating;
	public Category Categ = Category.Undefined;
	// Name on the camera label; empty uses the flavour's name.
	public string DisplayName;
	[Space(5)]
	public float Distance;
	public float Height;
	public float FieldOfView = 60f;
	[Space(5)]
	public bool CanShowVectorIcon = true;


	public Vector3 Position
	{
		get { return transform.position; }
	}

	public Quaternion Rotation
	{
		get { return transform.rotation; }
	}

	/// <summary>
	/// Floating views orbit their pivot; the others are fixed to it (cockpit, aiming).
	/// </summary>
	public bool IsFloating
	{
		get { return Distance > 0f; }
	}


	/// <summary>
	/// Where the camera sits: Distance behind the pivot along its forward and Height above it
	/// along its up.
	/// </summary>
	public Vector3 GetPositionWithDistHeight()
	{
		Transform t = transform;
		return t.position - t.forward * Distance + t.up * Height;
	}


	public string GetDisplayName()
	{
		return string.IsNullOrEmpty(DisplayName) ? GetFlavourName(Flavo) : DisplayName;
	}


	/// <summary>
	/// The flavour's name in words, e.g. "COCKPIT CLOSE CAPTAIN".
	/// </summary>
	public static string GetFlavourName(Flavour flavour)
	{
		if (flavour == Flavour.Invalid)
		{
			return string.Empty;
		}

		string name = flavour.ToString();
		StringBuilder sb = new StringBuilder(name.Length + 4);
		for (int i = 0; i < name.Length; i++)
		{
			char c = name[i];
			if (c == '_')
			{
				sb.Append(' ');
			}
			else
			{
				if (i > 0 && char.IsUpper(c) && char.IsLower(name[i - 1]))
				{
					sb.Append(' ');
				}
				sb.Append(char.ToUpperInvariant(c));
			}
		}
		return sb.ToString();
	}
}
