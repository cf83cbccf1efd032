using System.Globalization;
using DrasaNia;
using SimpleJSON;
using UnityEngine;

public class PubnubTrackingData
{
	#region Fields

	public string id;
	public float lon;
	public float lat;
	public float rotation;
    public Faction? faction;

    public bool isDrone;
	#endregion Fields
	#region Methods

	/// <summary>
	/// Numbers are formatted with the invariant culture, so a locale with decimal commas still
	/// writes "1.5".
	/// </summary>
	public string ToJSONString()
	{
		JSONNode jsonData = new JSONClass();
		jsonData["id"] = id;
		jsonData["lon"] = lon.ToString(CultureInfo.InvariantCulture);
		jsonData["lat"] = lat.ToString(CultureInfo.InvariantCulture);
		jsonData["rotation"] = rotation.ToString(CultureInfo.InvariantCulture);
        // Flag written as "1" or "0", not a JSON boolean.
        jsonData["drone"] = isDrone ? "1" : "0";
        // The faction key appears only when a faction is set; receivers must allow for it being
        // absent.
        if (faction!=null) jsonData["faction"] = faction.ToString();
		return jsonData.ToString(string.Empty);
	}
    #endregion Methods
}
