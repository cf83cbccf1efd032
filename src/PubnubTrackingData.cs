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
	/// Numbers are formatted with the current culture, so a locale with decimal commas writes "1,5"
	/// instead of "1.5".
	/// </summary>
	public string ToJSONString()
	{
		JSONNode jsonData = new JSONClass();
		jsonData["id"] = id;
		jsonData["lon"] = lon.ToString();
		jsonData["lat"] = lat.ToString();
		jsonData["rotation"] = rotation.ToString();
        // Flag written as "1" or "0", not a JSON boolean.
        jsonData["drone"] = isDrone ? "1" : "0";
        // The faction key appears only when a faction is set; receivers must allow for it being
        // absent.
        if (faction!=null) jsonData["faction"] = faction.ToString();
		return jsonData.ToString(string.Empty);
	}
    #endregion Methods
}
