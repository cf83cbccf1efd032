/*
 * Immutable latitude/longitude value that converts to Vector2 with x as longitude and y as
 * latitude, plus planar interpolation and distance helpers.
 */
using UnityEngine;

public struct GeoLocation
{
	private readonly float lattitude, longitude;
	public static readonly GeoLocation UnusedMarker = new GeoLocation(-333, -333);
	
	public float Lattitude {
		get { return lattitude; }
	}
	
	public float Longitude {
		get { return longitude; }
	}

	public GeoLocation(Vector2 v)
	{
		lattitude = v.y;
		longitude = v.x;
	}
	
	/// <summary>
	/// Argument order is longitude first, then latitude, matching the Vector2 layout.
	/// </summary>
	public GeoLocation(float longitude, float lattitude)
	{
		this.longitude = longitude;
		this.lattitude = lattitude;
	}

	public Vector2 ToVector2()
	{
		return new Vector2(longitude, lattitude);
	}

    public override string ToString()
    {
        return "(LON: " + Longitude + "LAT: " + Lattitude + ")";
    }

    /// <summary>
    /// Interpolates each coordinate separately; Mathf.Lerp clamps t to 0..1.
    /// </summary>
    public static GeoLocation Lerp(GeoLocation from, GeoLocation to, float t)
    {
        return new GeoLocation(
            Mathf.Lerp(from.Longitude, to.Longitude,t),
            Mathf.Lerp(from.Lattitude, to.Lattitude,t));
    }

    /// <summary>
    /// Straight-line distance in degrees, not a great-circle distance; for example, (0,0) to (3,4)
    /// gives 5.
    /// </summary>
    public static float DistanceBetween(GeoLocation location1, GeoLocation location2)
    {
        float d_lat = location1.Lattitude - location2.Lattitude;
        float d_lon = location1.Longitude - location2.Longitude;
        return Mathf.Sqrt(d_lat * d_lat + d_lon * d_lon);
    }
}
