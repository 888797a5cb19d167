using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares materials between objects: the liveries by name, and the darkened (occluded) copies of
/// shared materials, one per occlusion level, so that objects occluded alike use one material.
/// </summary>
public class CommonMatManager : MonoBehaviour
{
	[Serializable]
	public sealed class Livery
	{
		public string Name;
		public Material Mat;
	}

	public const string LightOccProperty = "_LightOcc";
	public const string AmbientOccProperty = "_AmbientOcc";
	/// <summary>
	/// Occlusion values are rounded to this step when looking for a shared occluded material.
	/// </summary>
	public const float OccStep = 0.05f;

	public Livery[] Liveries;
	public int MaxCommonMaterials = 64;

	private class OccKey : IEquatable<OccKey>
	{
		public Material Shared;
		public int Light;
		public int Ambient;

		public bool Equals(OccKey other)
		{
			return other != null && (object)Shared == (object)other.Shared && Light == other.Light && Ambient == other.Ambient;
		}

		public override bool Equals(object obj) { return Equals(obj as OccKey); }

		public override int GetHashCode()
		{
			int h = Shared != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Shared) : 0;
			return (h * 397) ^ (Light * 31 + Ambient);
		}
	}

	private readonly Dictionary<OccKey, Material> occludedMaterials = new Dictionary<OccKey, Material>();


	private void Awake()
	{
		Useful.UseMatManager = this;
	}


	private void OnDestroy()
	{
		foreach (Material m in occludedMaterials.Values)
		{
			if (m != null)
				Destroy(m);
		}
		occludedMaterials.Clear();
	}


	/// <summary>
	/// Darkens occ as a copy of shared: its colour scaled by the light occlusion, and both factors
	/// kept for the shader.
	/// </summary>
	public static void SetMaterialOcclusion(Material occ, Material shared, float lightOcc, float ambientOcc)
	{
		if (occ == null || shared == null)
			return;

		Color c = shared.color;
		occ.color = new Color(c.r * lightOcc, c.g * lightOcc, c.b * lightOcc, c.a);
		occ.SetFloat(LightOccProperty, lightOcc);
		occ.SetFloat(AmbientOccProperty, ambientOcc);
	}


	public Material GetLiveryMaterial(string name)
	{
		if (Liveries == null || string.IsNullOrEmpty(name))
			return null;
		foreach (Livery livery in Liveries)
		{
			if (livery.Name == name)
				return livery.Mat;
		}
		return null;
	}


	/// <summary>
	/// The shared occluded copy of a material for these occlusion values (rounded to OccStep);
	/// made when canCreate and there is room, otherwise null.
	/// </summary>
	public Material GetOccludedMaterial(Material shared, float lightOcc, float ambientOcc, bool canCreate)
	{
		if (shared == null)
			return null;

		OccKey key = new OccKey
		{
			Shared = shared,
			Light = Mathf.RoundToInt(lightOcc / OccStep),
			Ambient = Mathf.RoundToInt(ambientOcc / OccStep)
		};

		Material mat;
		if (occludedMaterials.TryGetValue(key, out mat) && mat != null)
			return mat;

		if (!canCreate || occludedMaterials.Count >= MaxCommonMaterials)
			return null;

		mat = new Material(shared);
		SetMaterialOcclusion(mat, shared, key.Light * OccStep, key.Ambient * OccStep);
		occludedMaterials[key] = mat;
		return mat;
	}
}
