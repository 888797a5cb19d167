/*
 * Test menu that shows the readiness of Chartboost ads (system initialised, static, video and
 * rewarded ads) by label text and colour, polling the ads system every frame. OneTimeInit only
 * caches the manager and its ads system, and SetActive also repositions the rewarded ads display.
 */
using UnityEngine;


public class MenuTestCoins : MenuCoins // keeping setts menu small for now, later remaining ingame purchase and rewarded ads should move to a More menu tab
{
	public UILabel SystemReadyLabel;
	public UILabel LocStaticAdLabel;
	public UILabel LocVideoAdLabel;
	public UILabel LocRewardedAdLabel;

	/// <summary>
	/// Last shown states; labels are recoloured only when a polled state differs, so with these
	/// starting false, labels keep their initial look until a true state is seen.
	/// </summary>
	bool prevReady = false;
	bool prevStatic = false;
	bool prevVideo = false;
	bool prevRewarded = false;
	
	
	public override void OneTimeInit(UIManager manager) // will be called once by UIManager in its setup
	{
		this.manager = manager;
		adsSystem = manager.AdsSystem;
	}

	public override void SetActive(bool value)
	{
		base.gameObject.SetActive(value);
		manager.RewardedAds.Reposition(this, value);
	}
	
	
	
	void Update()
	{
		bool b = adsSystem.IsChartboostReady;
		
		if (b != prevReady)
		{
			SystemReadyLabel.text = b ? "CHARTBOOST INITIALIZED" : "CHARTBOOST NOT INITIALIZED";
			SystemReadyLabel.color = b ? manager.ImportantColor : manager.WarningColor;
			
			prevReady = b;
		}
		
		// Ad availability is polled only while the system is ready; otherwise any ad label last
		// shown as available is reset to the warning colour once.
		if (b)
		{
			b = adsSystem.HasCBStaticAd;
			if (b != prevStatic)
			{
				LocStaticAdLabel.color = b ? manager.ImportantColor : manager.WarningColor;
				prevStatic = b;
			}
			
			b = adsSystem.HasCBVideoAd;
			if (b != prevVideo)
			{
				LocVideoAdLabel.color = b ? manager.ImportantColor : manager.WarningColor;
				prevVideo = b;
			}
			
			b = adsSystem.HasCBRewardedAd;
			if (b != prevRewarded)
			{
				LocRewardedAdLabel.color = b ? manager.ImportantColor : manager.WarningColor;
				prevRewarded = b;
			}
		}
		else
		{
			if (prevStatic)
			{
				LocStaticAdLabel.color = manager.WarningColor;
				prevStatic = false;
			}
			
			if (prevVideo)
			{
				LocVideoAdLabel.color = manager.WarningColor;
				prevVideo = false;
			}
			
			if (prevRewarded)
			{
				LocRewardedAdLabel.color = manager.WarningColor;
				prevRewarded = false;
			}
		}
	}
}
