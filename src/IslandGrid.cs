using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An island of the world: the named places on it (airports ...), each knowing its squared
/// distance to the viewer (the main camera), refreshed every frame; and the terrain renderers
/// whose materials follow the quality setting.
/// </summary>
public class IslandGrid : MonoBehaviour
{
	[Serializable]
	public class GridObject
	{
		public string Name;
		public Transform Trans;			// null: the island itself
		public Vector3 LocalCenter;		// in Trans' (or the island's) space
		[HideInInspector] public float LastSqDist = float.MaxValue;
	}

	public GridObject[] Objects;
	[Space(5f)]
	public Renderer[] TerrainRenderers;
	public Material HighQualityMaterial;	// with the terrain bump
	public Material LowQualityMaterial;

	private readonly List<GridObject> extraObjects = new List<GridObject>();


	/// <summary>
	/// The place of that name; one centred on the island is made for a name not listed.
	/// </summary>
	public GridObject FindGridObject(string objName)
	{
		if (Objects != null)
		{
			foreach (GridObject obj in Objects)
			{
				if (obj.Name == objName)
				{
					Refresh(obj, ViewerPosition());
					return obj;
				}
			}
		}
		foreach (GridObject obj in extraObjects)
		{
			if (obj.Name == objName)
				return obj;
		}

		GridObject added = new GridObject { Name = objName };
		Refresh(added, ViewerPosition());
		extraObjects.Add(added);
		return added;
	}


	public void SetMaterialsQuality(bool high)
	{
		Material mat = high ? HighQualityMaterial : LowQualityMaterial;
		if (mat == null || TerrainRenderers == null)
			return;
		foreach (Renderer r in TerrainRenderers)
		{
			if (r != null)
				r.sharedMaterial = mat;
		}
	}


	private void Update()
	{
		Vector3 viewer = ViewerPosition();
		if (Objects != null)
		{
			foreach (GridObject obj in Objects)
				Refresh(obj, viewer);
		}
		foreach (GridObject obj in extraObjects)
			Refresh(obj, viewer);
	}


	private void Refresh(GridObject obj, Vector3 viewer)
	{
		Transform t = obj.Trans != null ? obj.Trans : transform;
		obj.LastSqDist = (t.TransformPoint(obj.LocalCenter) - viewer).sqrMagnitude;
	}


	private Vector3 ViewerPosition()
	{
		Camera cam = Camera.main;
		if (cam != null)
			return cam.transform.position;
		if (Useful.UseFollowCams != null)
			return Useful.UseFollowCams.transform.position;
		return transform.position;
	}
}
