/// <summary>
/// Plain data holder with public fields for a point's category, location, coin and energy values,
/// area and own ids, and account holders; it has no logic.
/// </summary>
public class PointOfInterestData
{
    public DrasaNia.PointOfInterestCategory category;
    public GeoLocation geoLocation;
    public int coins;
    public int energy;
    public string areaId;
    public string id;
    public string[] accountHolders;
}
