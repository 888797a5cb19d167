/// <summary>
/// A component that reacts to the damage its Damageable takes (the aircraft physics, for one).
/// </summary>
public interface IDamageReceiver
{
	void OnApplyDamageEffect(Damageable.DamageData dmgData);
}
