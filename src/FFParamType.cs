/// <summary>
/// Kind of a free flight parameter (FFParam). The order matters: the items the menu labels as
/// "ITEM" are those up to ItemSlipperyRunways.
/// </summary>
public enum FFParamType
{
	LocationAirport,
	LocationInFlight,
	LocationOff,
	LocationTransported,
	Item4x4Parachute,
	ItemPlanePackages,
	ItemSlipperyRunways,
	ItemAutoReturn,
	ItemAutoPilot,
	ItemInPerson
}
