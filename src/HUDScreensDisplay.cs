using UnityEngine;

/// <summary>
/// The cockpit screens shown over the panel, one at a time: linked to the aircraft they read, cycled
/// by the player (OnNextScreen), and switched to for a while by the game (e.g. the damage screen for
/// 3 seconds after a damage, then back to the screen that was shown).
/// </summary>
public class HUDScreensDisplay : MonoBehaviour
{
	public ScreenCockpit[] Screens;
	public UILabel TitleLabel;

	protected AircraftPhysics aircraft;
	protected AircraftPhysics initializedFor;
	protected int idxCrtScreen;
	protected int idxPrepped = -1;
	protected int idxReturn = -1;
	protected float tempTimer;


	/// <summary>
	/// Links the screens to the aircraft (null hides them all). Screens are initialised once per
	/// aircraft; a screen shown for a while ends, and a screen prepared with PrepSwitchToScreen is
	/// shown first.
	/// </summary>
	public void LinkToAircraft(AircraftPhysics aircraft)
	{
		this.aircraft = aircraft;
		tempTimer = 0f;
		if (idxReturn >= 0)
		{
			idxCrtScreen = idxReturn;
			idxReturn = -1;
		}

		if (aircraft != null)
		{
			if (aircraft != initializedFor)
			{
				initializedFor = aircraft;
				foreach (ScreenCockpit screen in Screens)
				{
					if (screen != null)
					{
						screen.ExplicitInit(aircraft);
					}
				}
			}
			if (idxPrepped >= 0)
			{
				idxCrtScreen = idxPrepped;
				idxPrepped = -1;
			}
			ShowScreen(idxCrtScreen);
		}
		else
		{
			ShowScreen(-1);
		}
	}

	public T FindScreen<T>() where T : ScreenCockpit
	{
		foreach (ScreenCockpit screen in Screens)
		{
			T found = screen as T;
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Shows the first screen of type T: for duration seconds and then the screen shown before, or
	/// for good when duration is not positive.
	/// </summary>
	public void SwitchToScreen<T>(float duration) where T : ScreenCockpit
	{
		int idx = FindScreenIndex(typeof(T));
		if (idx < 0)
		{
			return;
		}
		if (duration > 0f)
		{
			// A screen already shown for a while keeps the screen to return to.
			if (idxReturn < 0 && idx != idxCrtScreen)
			{
				idxReturn = idxCrtScreen;
			}
			tempTimer = duration;
		}
		else
		{
			idxReturn = -1;
			tempTimer = 0f;
		}
		if (idxReturn >= 0 || duration <= 0f)
		{
			idxCrtScreen = idx;
			if (aircraft != null)
			{
				ShowScreen(idxCrtScreen);
			}
		}
	}

	/// <summary>
	/// Chooses the screen shown next (index into Screens): at once when linked, else at the next
	/// link.
	/// </summary>
	public void PrepSwitchToScreen(int idxScreen)
	{
		if (idxScreen < 0 || idxScreen >= Screens.Length)
		{
			return;
		}
		if (aircraft != null)
		{
			idxPrepped = -1;
			idxReturn = -1;
			tempTimer = 0f;
			idxCrtScreen = idxScreen;
			ShowScreen(idxCrtScreen);
		}
		else
		{
			idxPrepped = idxScreen;
		}
	}

	void Update()
	{
		if (tempTimer > 0f)
		{
			tempTimer -= Time.deltaTime;
			if (tempTimer <= 0f)
			{
				tempTimer = 0f;
				if (idxReturn >= 0)
				{
					idxCrtScreen = idxReturn;
					idxReturn = -1;
					if (aircraft != null)
					{
						ShowScreen(idxCrtScreen);
					}
				}
			}
		}
	}

	protected int FindScreenIndex(System.Type type)
	{
		for (int i = 0; i < Screens.Length; i++)
		{
			if (Screens[i] != null && type.IsAssignableFrom(Screens[i].GetType()))
			{
				return i;
			}
		}
		return -1;
	}

	protected void ShowScreen(int idx)
	{
		for (int i = 0; i < Screens.Length; i++)
		{
			if (Screens[i] != null)
			{
				Screens[i].gameObject.SetActive(i == idx);
			}
		}
		if (TitleLabel != null)
		{
			TitleLabel.text = (idx >= 0 && idx < Screens.Length && Screens[idx] != null) ? Screens[idx].Title : string.Empty;
		}
	}


	//
	// Callbacks
	//

	void OnNextScreen()
	{
		if (aircraft == null || Screens.Length == 0)
		{
			return;
		}
		idxReturn = -1;
		tempTimer = 0f;
		idxCrtScreen = (idxCrtScreen + 1) % Screens.Length;
		ShowScreen(idxCrtScreen);
		Useful.PlayClickButtonSound();
	}
}
