using UnityEngine;

/// <summary>
/// A checkpoint on the map. The mission counts its checkpoint changes in OperationRefreshRemCP
/// (checkpoints no longer shown) and OperationRefreshSetCP (checkpoints newly shown), so a map can
/// Refresh its checkpoint items when a counter moved.
/// </summary>
public class MapItemCheckpoint : MapItem
{
	public static int OperationRefreshRemCP;
	public static int OperationRefreshSetCP;

	private int setVisible = 1;


	public Checkpoint Checkpoint { get; private set; }

	/// <summary>
	/// 0 hides the marker, 1 shows it, 2 and above make it follow the checkpoint's IsVisibleNow.
	/// </summary>
	public int SetVisible
	{
		set
		{
			setVisible = value;
			RefreshVisible();
		}
	}


	public MapItemCheckpoint(Checkpoint checkpoint, GameObject prefab, Transform parent, float alpha)
		: base(checkpoint.transform, prefab, parent, alpha)
	{
		Checkpoint = checkpoint;
	}


	private void RefreshVisible()
	{
		if (markerGo != null)
		{
			bool visible = setVisible >= 2 ? Checkpoint.IsVisibleNow : setVisible == 1;
			if (markerGo.activeSelf != visible)
			{
				markerGo.SetActive(visible);
			}
		}
	}


	public override bool UpdatePosRelative(Vector3 refPos, Vector3 planarForward, Vector3 planarRight, float refHeading, float scale, float offsetY)
	{
		if (Checkpoint == null)
		{
			return false;
		}
		RefreshVisible();
		return base.UpdatePosRelative(refPos, planarForward, planarRight, refHeading, scale, offsetY);
	}


	/// <summary>
	/// Drops the items of the mission's checkpoints no longer shown; with a prefab and a parent,
	/// also adds items (at the given alpha) for the mission's shown checkpoints that have none.
	/// </summary>
	public static void Refresh(ArrayR<MapItem> items, Mission mission, GameObject prefab, Transform parent, float alpha)
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			MapItemCheckpoint item = items[i] as MapItemCheckpoint;
			if (item != null && (item.Checkpoint == null || (item.Checkpoint.Mission == mission && !item.Checkpoint.IsVisibleNow)))
			{
				item.DestroyMarker();
				items.ReplaceWithLast(i);
			}
		}

		if (prefab == null || parent == null)
		{
			return;
		}

		foreach (Checkpoint checkpoint in mission.Checkpoints)
		{
			if (!checkpoint.IsVisibleNow)
			{
				continue;
			}

			bool found = false;
			foreach (MapItem mapItem in items)
			{
				MapItemCheckpoint item = mapItem as MapItemCheckpoint;
				if (item != null && item.Checkpoint == checkpoint)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				items.Add(new MapItemCheckpoint(checkpoint, prefab, parent, alpha));
			}
		}
	}
}
