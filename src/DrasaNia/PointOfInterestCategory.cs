namespace DrasaNia
{
	/// <summary>
	/// The order matters: Game takes the POI prefab at the SecretPoi index.
	/// </summary>
	public enum PointOfInterestCategory
	{
		Bank,
		Energy,
		Coins,
		Other,
		SecretPoi
	}
}
