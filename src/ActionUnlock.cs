/// <summary>
/// Unlock state of a purchasable item, ordered: Locked &lt; ToUnlock &lt;= Unlocked. ToUnlock means
/// the item has just been unlocked by the current request (the purchase went through).
/// </summary>
public enum ActionUnlock
{
	Locked,
	ToUnlock,
	Unlocked
}
