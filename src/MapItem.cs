using UnityEngine;

/// <summary>
/// A marker on the moving map of the navigation screen, following a world object. The map is
/// heading-up around the reference (the aircraft): scale gives map units per world metre.
/// </summary>
public class MapItem
{
	protected Transform target;
	protected GameObject markerGo;


	public UIWidget Marker { get; protected set; }


	/// <summary>
	/// A marker made from the prefab under parent, at the given alpha; no marker is made when
	/// either is null.
	/// </summary>
	public MapItem(Transform target, GameObject prefab, Transform parent, float alpha)
	{
		this.target = target;
		if (prefab != null && parent != null)
		{
			markerGo = (GameObject) Object.Instantiate(prefab);
			Transform t = markerGo.transform;
			Vector3 localScale = prefab.transform.localScale;
			t.parent = parent;
			t.localScale = localScale;
			t.localPosition = Vector3.zero;
			Marker = markerGo.GetComponentInChildren<UIWidget>(true);
			if (Marker != null)
			{
				Marker.alpha = alpha;
			}
		}
	}


	public static MapItem Create(PhysSystem physSystem, GameObject prefab, Transform parent, float alpha)
	{
		return new MapItem(physSystem.transform, prefab, parent, alpha);
	}


	/// <summary>
	/// Places the marker relative to the reference position and planar axes, turned by the
	/// target's heading less the reference heading (degrees). False when the target is gone, so
	/// the item must be dropped.
	/// </summary>
	public virtual bool UpdatePosRelative(Vector3 refPos, Vector3 planarForward, Vector3 planarRight, float refHeading, float scale, float offsetY)
	{
		if (target == null)
		{
			return false;
		}
		if (markerGo == null)
		{
			return true;
		}

		Vector3 diff = target.position - refPos;
		Transform t = markerGo.transform;
		t.localPosition = new Vector3(Vector3.Dot(diff, planarRight) * scale, Vector3.Dot(diff, planarForward) * scale + offsetY, t.localPosition.z);
		float relHeading = Useful.GetVectorHeading(target.forward) - refHeading;
		t.localEulerAngles = new Vector3(0f, 0f, -relHeading);
		return true;
	}


	public void DestroyMarker()
	{
		if (markerGo != null)
		{
			Object.Destroy(markerGo);
			markerGo = null;
			Marker = null;
		}
	}
}
