using UnityEngine;

/// <summary>
/// Screen markers over world objects (aim points, current checkpoints), placed every frame where
/// the main camera sees them, and the placing of external indicators (e.g. the velocity icon).
/// Screen points become this display's local positions around the screen centre, scaled by
/// UIUnitsPerPixel.
/// </summary>
public class MarkersDisplay : MonoBehaviour
{
	public enum VisualType
	{
		Normal,
		ShowArrow
	}

	private sealed class Marker
	{
		public int Id;
		public Transform Target;
		public Checkpoint Checkpoint;
		public GameObject Visual;
		public GameObject Arrow;
	}

	public GameObject PrefabAimMarker;
	public GameObject PrefabCheckpointMarker;
	public float UIUnitsPerPixel = 1f;

	private ArrayR<Marker> markers;
	private int nextUniqueId;


	public void OneTimeInit()
	{
		markers = new ArrayR<Marker>(0, 8);
		nextUniqueId = 0;
	}


	public int AddMarker(AimPoint aimPoint)
	{
		return AddMarker(aimPoint.transform, null, PrefabAimMarker);
	}


	public int AddMarker(Checkpoint checkpoint)
	{
		int idx = FindMarker(checkpoint);
		return idx >= 0 ? markers[idx].Id : AddMarker(checkpoint.transform, checkpoint, PrefabCheckpointMarker);
	}


	private int AddMarker(Transform target, Checkpoint checkpoint, GameObject prefab)
	{
		Marker marker = new Marker();
		marker.Id = nextUniqueId++;
		marker.Target = target;
		marker.Checkpoint = checkpoint;
		if (prefab != null)
		{
			marker.Visual = (GameObject) Instantiate(prefab);
			Transform t = marker.Visual.transform;
			Vector3 localScale = prefab.transform.localScale;
			t.parent = transform;
			t.localScale = localScale;
			Transform arrow = t.Find("Arrow");
			if (arrow != null)
			{
				marker.Arrow = arrow.gameObject;
				marker.Arrow.SetActive(false);
			}
			marker.Visual.SetActive(false);
		}
		markers.Add(marker);
		return marker.Id;
	}


	public void RemoveMarker(int uniqueId)
	{
		for (int i = markers.Count - 1; i >= 0; i--)
		{
			if (markers[i].Id == uniqueId)
			{
				RemoveMarkerAt(i);
				return;
			}
		}
	}


	public void RemoveMarker(Checkpoint checkpoint)
	{
		int idx = FindMarker(checkpoint);
		if (idx >= 0)
		{
			RemoveMarkerAt(idx);
		}
	}


	public void RemoveAllMarkers()
	{
		for (int i = markers.Count - 1; i >= 0; i--)
		{
			RemoveMarkerAt(i);
		}
	}


	private void RemoveMarkerAt(int idx)
	{
		if (markers[idx].Visual != null)
		{
			Destroy(markers[idx].Visual);
		}
		markers.RemAt(idx);
	}


	private int FindMarker(Checkpoint checkpoint)
	{
		for (int i = 0; i < markers.Count; i++)
		{
			if (markers[i].Checkpoint == checkpoint)
			{
				return i;
			}
		}
		return -1;
	}


	/// <summary>
	/// Shows (or with remove hides) a visual of the checkpoint's marker; showing it on a
	/// checkpoint without a marker adds one.
	/// </summary>
	public void RefreshMarkerVisual(Checkpoint checkpoint, VisualType visual, bool remove = false)
	{
		if (checkpoint == null)
		{
			return;
		}

		int idx = FindMarker(checkpoint);
		if (idx < 0)
		{
			if (remove)
			{
				return;
			}
			AddMarker(checkpoint);
			idx = markers.Count - 1;
		}

		GameObject arrow = markers[idx].Arrow;
		if (visual == VisualType.ShowArrow && arrow != null)
		{
			arrow.SetActive(!remove);
		}
	}


	/// <summary>
	/// Moves the indicator (a child of this display's space) over the world position, rolled along
	/// the world right vector; lerp eases it there (1 goes at once). False, and the indicator is
	/// left alone, when the position is behind the camera.
	/// </summary>
	public bool RefreshExternalIndicator(Transform indicator, Vector3 worldPos, Vector3 worldRight, float lerp)
	{
		Camera cam = GetCamera();
		if (cam == null)
		{
			return false;
		}

		Vector3 localPos;
		if (!WorldToLocal(cam, worldPos, out localPos))
		{
			return false;
		}

		Vector3 rightPos;
		float roll = 0f;
		if (WorldToLocal(cam, worldPos + worldRight, out rightPos))
		{
			Vector3 dir = rightPos - localPos;
			roll = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		}

		localPos.z = indicator.localPosition.z;
		indicator.localPosition = Vector3.Lerp(indicator.localPosition, localPos, lerp);
		Vector3 eulers = indicator.localEulerAngles;
		eulers.z = Mathf.LerpAngle(eulers.z, roll, lerp);
		indicator.localEulerAngles = eulers;
		return true;
	}


	private Camera GetCamera()
	{
		FollowCams cams = Useful.UseFollowCams;
		return (cams != null && cams.MainCamera != null) ? cams.MainCamera : Camera.main;
	}


	private bool WorldToLocal(Camera cam, Vector3 worldPos, out Vector3 localPos)
	{
		Vector3 screen = cam.WorldToScreenPoint(worldPos);
		localPos = new Vector3((screen.x - Screen.width * 0.5f) * UIUnitsPerPixel,
							   (screen.y - Screen.height * 0.5f) * UIUnitsPerPixel, 0f);
		return screen.z > 0f;
	}


	private void LateUpdate()
	{
		if (markers == null || markers.Count == 0)
		{
			return;
		}

		Camera cam = GetCamera();
		for (int i = markers.Count - 1; i >= 0; i--)
		{
			Marker marker = markers[i];
			if (marker.Target == null)
			{
				RemoveMarkerAt(i);
				continue;
			}
			if (marker.Visual == null)
			{
				continue;
			}

			Vector3 localPos = Vector3.zero;
			bool visible = cam != null && WorldToLocal(cam, marker.Target.position, out localPos)
				&& (marker.Checkpoint == null || marker.Checkpoint.IsVisibleNow);
			if (visible)
			{
				marker.Visual.transform.localPosition = localPos;
			}
			if (marker.Visual.activeSelf != visible)
			{
				marker.Visual.SetActive(visible);
			}
		}
	}
}
