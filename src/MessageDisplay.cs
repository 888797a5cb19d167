using UnityEngine;

public class MessageDisplay : MonoBehaviour
{
	/// <summary>
	/// Timers at or above this value count as persistent and block ShowMessage until cleared or
	/// hidden.
	/// </summary>
	const float PersistentMessageTime = 10000;


	[Space(5)]
	public GameObject Container;
	public UILabel Title;
 	public UILabel Msg;
	public UISprite Back;
	public UISprite Frame;
	public UISprite Shadow;
	
	public float TimeDisplayMessage = 3; // time in seconds to display message
	public float TimeFadeOutMessage = 1; // time in seconds to fade out message when HideMessage() is called. Zero to hide without fading out message
	
	float defaultBackAlpha;
	float messageTimer;


	public void OneTimeInit()
	{
		defaultBackAlpha = Back.alpha;
	}
	
	public void Clear()
	{
		messageTimer = 0;
		Container.SetActive(false);
	}
	
	/// <summary>
	/// A null title clears the title; a null msg clears the message; both null leaves the current
	/// message as it is. A time of 0 or less uses TimeDisplayMessage.
	/// </summary>
	public void ShowMessage(string title, string msg, float time = 0)
	{
		if (messageTimer >= PersistentMessageTime)
		{
			return; // don't override a persistent message
		}
		
		if (title == null) // clear title?
		{
			if (msg == null) // clear msg?
			{
				return; // don't clear both
			}
			
			Title.text = string.Empty;
		}
		else
		{
			Title.text = title;
		}
		
		Msg.text = msg != null? msg : string.Empty;
		
		messageTimer = time > 0? time : TimeDisplayMessage;
		Container.SetActive(true);
	}
	
	public void HideMessage(bool fadeOut = false)
	{
		if (!fadeOut)
		{
			Title.text = string.Empty;
			Msg.text = string.Empty;
			messageTimer = 0;
			Container.SetActive(false);
		}
		else
		{
			// Restarting the timer at the fade length makes Update fade from full alpha down to
			// zero.
			messageTimer = TimeFadeOutMessage;
		}
	}

	
	void Update()
	{
		if (messageTimer >= 0) // timer are set to negative for the rest of game after time expires
		{
			messageTimer -= Time.deltaTime;
			// Alpha stays at 1 until the timer falls below TimeFadeOutMessage, then fades linearly
			// to 0, e.g. 0.5 s left with a 1 s fade gives 0.5.
			float alpha = Mathf.InverseLerp(0, TimeFadeOutMessage, messageTimer);
			
			Title.alpha = alpha;
			Msg.alpha = alpha;
			Back.alpha = Mathf.Lerp(0, defaultBackAlpha, alpha);
			Frame.alpha = alpha;
			Shadow.alpha = alpha;

			// The timer keeps falling below zero, so the final negative tick is the last one that
			// runs.
			if (messageTimer <= 0)
			{
				Container.SetActive(false);
			}
		}
	}
}
