/// <summary>
/// Lists pickup kinds, with None at value 0, the enum's default.
/// </summary>
public enum PickupType
{
	None,
	Money,
	Special,
	Travel
};
