using System;

/// <summary>
/// Orbit parameters for the AI pilot (AircraftAIInput.SetOrbitPath): the ground distance range
/// the orbit keeps, the inner and outer radius, and the speed limit on the orbit.
/// </summary>
[Serializable]
public class APOrbitParams
{
	public float GndDistMin = 300f;
	public float GndDistMax = 1500f;
	public float InnerRadius = 800f;
	public float OuterRadius = 1200f;
	public float SpeedLimit = 100f;
}
