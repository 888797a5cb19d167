using UnityEngine;

/// <summary>
/// A mission module: an object spawned by a mission that runs part of its gameplay (cargo
/// operations, training lessons). The mission calls PrepareBeforeMission once all its objects are
/// spawned and initialised, with the module's own mission object (its data parameters).
/// </summary>
public abstract class ModMission : MonoBehaviour
{
	public virtual void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
	{
	}
}
