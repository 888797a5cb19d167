/// <summary>
/// Names three physics kinds: Aircraft, Vehicle and Person.
/// </summary>
public enum PhysTypeSystem
{
	Aircraft,
	Vehicle,
	Person
}
