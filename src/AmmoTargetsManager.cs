using UnityEngine;

/// <summary>
/// The objects that weapons may aim at (e.g. wreck parts), each with its radius. A target keeps
/// its index until removed; freed indices are reused.
/// </summary>
public class AmmoTargetsManager : MonoBehaviour
{
	public struct Target
	{
		public GameObject Object;
		public float Radius;
	}

	private ArrayR<Target> targets = new ArrayR<Target>(0, 32);
	private ArrayR<int> freeIndices = new ArrayR<int>(0, 16);


	private void Awake()
	{
		Useful.UseAmmoTargetsMng = this;
	}


	public int AddTarget(GameObject go, float radius)
	{
		Target target = new Target { Object = go, Radius = radius };
		if (freeIndices.Count > 0)
		{
			int idx = freeIndices.LastElement;
			freeIndices.RemLast(1);
			targets[idx] = target;
			return idx;
		}

		targets.Add(target);
		return targets.Count - 1;
	}


	/// <summary>
	/// Removes the target at idx; a negative or freed index (e.g. -1, no target) is ignored.
	/// </summary>
	public void RemTarget(int idx)
	{
		if (idx < 0 || idx >= targets.Count || freeIndices.FindByValue(idx) >= 0)
		{
			return;
		}

		targets[idx] = new Target();
		freeIndices.Add(idx);
	}
}
