using UnityEngine;

/// <summary>
/// Holds the world (islands, airports, water). Its origin may move away from the world's zero:
/// positions kept in world-container space (ConvertToWorldCont) stay right when it does, and
/// ConvertToWorldSpace gives them back. With RepositionDistance set, the world is moved back near
/// the viewer when the viewer goes that far from zero (OnWorldRepositioned tells of it).
/// </summary>
public class WorldContainer : MonoBehaviour
{
	public Airport[] Airports;
	[Space(5f)]
	public float WaterLevel;					// [m] water surface, in world-container space
	[Space(5f)]
	public float RepositionDistance;			// [m] 0: the world is never moved

	private IslandGrid[] islands;

	public Vector3 Origin { get { return transform.position; } }
	public Vector4 Origin4 { get { Vector3 o = Origin; return new Vector4(o.x, o.y, o.z, 0f); } }


	private void Awake()
	{
		Useful.UseWorldContainer = this;
		if (Airports == null || Airports.Length == 0)
			Airports = GetComponentsInChildren<Airport>(true);
		islands = GetComponentsInChildren<IslandGrid>(true);
		RefreshOriginY();
	}


	public Vector3 ConvertToWorldSpace(Vector3 worldContPos)
	{
		return worldContPos + Origin;
	}


	public Vector3 ConvertToWorldCont(Vector3 worldPos)
	{
		return worldPos - Origin;
	}


	/// <summary>
	/// World y of the water surface at pos (a flat sea).
	/// </summary>
	public float GetWaterY(Vector3 pos)
	{
		return Origin.y + WaterLevel;
	}


	public void AddSignalLight(Vector3 worldContPos, float size, Color colorA, Color colorB)
	{
		// nothing draws signal lights headless
	}


	public void SetIslandsMaterialsQuality(bool high)
	{
		if (islands == null)
			islands = GetComponentsInChildren<IslandGrid>(true);
		foreach (IslandGrid island in islands)
			island.SetMaterialsQuality(high);
	}


	/// <summary>
	/// Moves the world, the mission's objects and the cameras by delta.
	/// </summary>
	public void Reposition(Vector3 delta)
	{
		transform.position += delta;
		Transform missionObjects = Useful.UseTempMissionTransform;
		if (missionObjects != null && !missionObjects.IsChildOf(transform))
			missionObjects.position += delta;
		if (Useful.UseFollowCams != null)
			Useful.UseFollowCams.transform.position += delta;
		RefreshOriginY();

		if (Useful.UseTimeWeatherMng != null)
			Useful.UseTimeWeatherMng.SendMessage("OnWorldRepositioned", delta, SendMessageOptions.DontRequireReceiver);
	}


	private void LateUpdate()
	{
		if (RepositionDistance <= 0f)
			return;
		Camera cam = Camera.main;
		if (cam == null)
			return;
		Vector3 camPos = cam.transform.position;
		camPos.y = 0f;
		if (camPos.sqrMagnitude > RepositionDistance * RepositionDistance)
			Reposition(-camPos);
	}


	private void RefreshOriginY()
	{
		Useful.UseOriginY = Origin.y + WaterLevel;
	}
}
