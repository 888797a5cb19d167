using UnityEngine;

/// <summary>
/// A runway on the map: its marker is stretched along the runway, to the runway's length at the
/// map's scale.
/// </summary>
public class MapItemRunway : MapItem
{
	private Runway runway;
	private Vector3 markerLocalScale;


	public MapItemRunway(Runway runway, GameObject prefab, Transform parent, float scale)
		: base(runway.transform, prefab, parent, 1f)
	{
		this.runway = runway;
		if (markerGo != null)
		{
			markerLocalScale = markerGo.transform.localScale;
			StretchMarker(scale);
		}
	}


	private void StretchMarker(float scale)
	{
		markerGo.transform.localScale = new Vector3(markerLocalScale.x, runway.Length * scale, markerLocalScale.z);
	}


	public override bool UpdatePosRelative(Vector3 refPos, Vector3 planarForward, Vector3 planarRight, float refHeading, float scale, float offsetY)
	{
		bool valid = base.UpdatePosRelative(refPos, planarForward, planarRight, refHeading, scale, offsetY);
		if (valid && markerGo != null)
		{
			StretchMarker(scale);
		}
		return valid;
	}
}
