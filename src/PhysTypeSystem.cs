/// <summary>
/// The kind of a PhysSystem.
/// </summary>
public enum PhysTypeSystem
{
	Aircraft,
	Vehicle,
	Person
}
