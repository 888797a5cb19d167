using UnityEngine;

/// <summary>
/// A part of the aircraft panel that follows its ModuleAircraftCommonUI: linked with it (null to
/// unlink, which hides its containers) and updated after it each frame.
/// </summary>
public class SubModuleUI : MonoBehaviour
{
	public GameObject[] UIContainers;

	protected ModuleAircraftCommonUI parentModule;


	public ModuleAircraftCommonUI ParentModule
	{
		get { return parentModule; }
	}


	public virtual void SubLinkTo(ModuleAircraftCommonUI module)
	{
		parentModule = module;
		foreach (GameObject container in UIContainers)
		{
			if (container != null)
			{
				container.SetActive(module != null);
			}
		}
	}

	public virtual void UpdateUI()
	{
	}
}
