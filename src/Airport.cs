/*
 * Describes an airport's runways, tower light and special positions in the scene. Start links the
 * airport to a grid object found by name in the parent IslandGrid and initialises each runway
 * once. It also caches the largest extent of the runways around the airport position. CheckInRange
 * and LightsCloseFactor add that extent to a range and compare the square against the grid
 * object's last squared distance, so they depend on Start having run.
 */
using UnityEngine;

public class Airport : MonoBehaviour
{
	#region Constants
	private const float SizeTowerLights = 4f;
	private static readonly Color ColorTowerLights = UnityEngine.Color.red;
	#endregion

	#region Fields
	[Space(5f)]
	public string NameForUI;
	public string NameIconUI;
	public string NameAsIslandGrid;
	public string UnlockId;
	public Runway[] Runways;
	[Space(5f)]
	public Vector3 PosLightTower;
	[Space(5f)]
	public float LightsRange = 4000f;		// [meters]
	[Space(5f)]
	public Vector3[] SpecialPosXZRotY;		// [meters, meters, degrees]
	// cache
	private float maxExtent;				// [meters] maximum airport extent
	private float lightsRangeSq;			// square of effective distance to notice lights enabled [meters]
	private IslandGrid.GridObject gridObj;
	#endregion



	#region API Properties
	/// <summary>
	/// Negative while the grid object is within LightsRange plus the extent; with LightsRange 4000
	/// and extent 1000 the threshold is 25,000,000.
	/// </summary>
	public float LightsCloseFactor { get { return gridObj.LastSqDist-lightsRangeSq; } }
	/// <summary>
	/// Taken from the first runway, 0.8 lower, so Runways must not be empty.
	/// </summary>
	public float TarmacHeight { get { return (Runways[0].transform.position+Vector3.down*0.8f).y; } }
	#endregion



	private void Start()
	{
		IslandGrid islandGrid = GetComponentInParent<IslandGrid>();
		gridObj = islandGrid.FindGridObject(NameAsIslandGrid);

		// compute maxExtent

		Vector3 pos = transform.position;

		for(int i = 0; i < Runways.Length; i++)
		{
			Runway rw = Runways[i];
			rw.OneTimeInit();
			float dist = 0.5f*rw.Length;

			float main = (rw.MainDir.FirstPoint.Position-pos).magnitude;

			float back = 0f;

			if(rw.BackDir != null)
				back = (rw.BackDir.FirstPoint.Position-pos).magnitude;

			// The extent grows to the largest of half a runway length and the distances from the
			// airport to the first point of the main and, if present, back direction.
			maxExtent = Mathf.Max(new float[]{maxExtent, dist, main, back});
		}

		lightsRangeSq = (LightsRange+maxExtent)*(LightsRange+maxExtent);
	}

	public void RefreshLights(WorldContainer world)
	{
		// add tower light
		world.AddSignalLight(transform.TransformPoint(PosLightTower)-world.Origin, SizeTowerLights, ColorTowerLights, ColorTowerLights);

		// refresh runway lights
		foreach(Runway rw in Runways)
			rw.TurnLightsOn(world);
	}

	// Special positions are [x, z] on the airport and a heading relative to it, at tarmac height.
	public void GetSpecialPosition(int idx, out Vector3 position, out Vector3 rotation)
	{
		// prm.x and prm.y are the local X and Z offsets; prm.z is the heading in degrees added to
		// the airport's own yaw.
		Vector3 prm = SpecialPosXZRotY[idx];
		position = transform.TransformPoint(new Vector3(prm.x, 0f, prm.y));
		position.y = TarmacHeight;
		rotation = new Vector3(0f, Useful.ClampAngle180(transform.eulerAngles.y + prm.z), 0f);
	}

	public bool CheckInRange(float range)
	{
		float sumRangeSq = (range+maxExtent)*(range+maxExtent);

		return gridObj.LastSqDist <= sumRangeSq;
	}

	public int GetTotalNumLights()
	{
		int numAll = 1;	// the tower light

		foreach(Runway rw in Runways)
		{
			numAll += rw.NumTotalLights;
		}

		return numAll;
	}

	/// <summary>
	/// Returns the index of the runway owning the path in either direction, or -1.
	/// </summary>
	public int IsOwnRunway(Path runwayPath)
	{
		for(int i = 0; i < Runways.Length; i++)
		{
			if(Runways[i].MainDir == runwayPath || Runways[i].BackDir == runwayPath)
				return i;
		}

		return -1;
	}
}
