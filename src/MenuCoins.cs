using UnityEngine;

/// <summary>
/// The main menu's page of wings (the game's coins): the balance, and the rewarded ads offer shown
/// on it.
/// </summary>
public class MenuCoins : MenuBaseMain
{
	public UICheckbox MenuCheckbox;
	public UILabel BalanceLabel;

	protected UIManager manager;
	protected AdsSystem adsSystem;


	public virtual void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
		adsSystem = manager.AdsSystem;
	}


	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}


	public override void SetActive(bool value)
	{
		base.SetActive(value);
		if (value && BalanceLabel != null)
		{
			BalanceLabel.text = manager.MissionsMng.CrtW.ToString();
		}
		manager.RewardedAds.Reposition(this, value);
	}


	/// <summary>
	/// An ads pack: its wings are paid at once, then it owes as many videos as those wings would
	/// earn as regular videos.
	/// </summary>
	void TakeAdsPack(int numWings)
	{
		Useful.PlayClickButtonSound();
		if (!adsSystem.PrepareAdsPack(numWings, Mathf.CeilToInt(numWings / (float)AdsSystem.RegularNumWings)))
		{
			manager.SetAdsNetworkError(adsSystem.ErrorText);
		}
		manager.RefreshRewardedAdsMode();
	}


	void OnAdsPackSmall()
	{
		TakeAdsPack(AdsSystem.PackSmallNumWings);
	}


	void OnAdsPackMedium()
	{
		TakeAdsPack(AdsSystem.PackMediumNumWings);
	}


	void OnAdsPackLarge()
	{
		TakeAdsPack(AdsSystem.PackLargeNumWings);
	}
}
