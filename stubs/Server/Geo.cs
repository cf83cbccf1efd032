// Stand-in for the game's servers (the building-tile service, and the map-tile maths the REST API
// stand-in uses), written for this project. Everything is derived deterministically from tile numbers.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer;

static class Geo
{
    public const int Zoom = 18;

    /// <summary>JSON output with text left as it is (no \u escapes for quotes, '<' or non-ASCII).</summary>
    public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static double TileX(double lon, int z = Zoom) => (lon + 180) / 360 * (1 << z);

    public static double TileY(double lat, int z = Zoom)
    {
        double r = lat * Math.PI / 180;
        return (1 - Math.Log(Math.Tan(r) + 1 / Math.Cos(r)) / Math.PI) / 2 * (1 << z);
    }

    public static double Lon(double x, int z = Zoom) => x / (1 << z) * 360 - 180;

    public static double Lat(double y, int z = Zoom) => Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / (1 << z)))) * 180 / Math.PI;

    public static string QuadKey(int x, int y)
    {
        var key = new char[Zoom];
        for (int i = 0; i < Zoom; i++)
        {
            int bit = Zoom - 1 - i;
            key[i] = (char)('0' + ((x >> bit) & 1) + 2 * ((y >> bit) & 1));
        }
        return new string(key);
    }

    public static bool FromQuadKey(string key, out int x, out int y)
    {
        x = y = 0;
        if (key == null || key.Length != Zoom) return false;
        foreach (char c in key)
        {
            if (c < '0' || c > '3') return false;
            x = x * 2 + (c - '0') % 2;
            y = y * 2 + (c - '0') / 2;
        }
        return true;
    }

    /// <summary>A stable hash (FNV-1a with a final mix), the same in every run.</summary>
    public static uint Hash(string s)
    {
        uint h = 2166136261;
        foreach (char c in s) h = (h ^ c) * 16777619;
        h ^= h >> 16; h *= 0x85ebca6b; h ^= h >> 13; h *= 0xc2b2ae35; h ^= h >> 16;
        return h;
    }

    /// <summary>A number in [0, 1] from a hash.</summary>
    public static double Frac(uint h) => h % 10001 / 10000.0;

    public static double Km(double lat1, double lon1, double lat2, double lon2)
    {
        double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLon = (lon2 - lon1) * rad;
        double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    /// <summary>The closed ring NW, NE, SE, SW, NW as [lon,lat] pairs.</summary>
    public static JsonArray Ring(double w, double s, double e, double n) =>
        new JsonArray(Point(w, n), Point(e, n), Point(e, s), Point(w, s), Point(w, n));

    public static JsonArray Point(double lon, double lat) => new JsonArray(lon, lat);

    /// <summary>3-8 rectangular footprints inside slippy tile z/x/y, heights 5-40.</summary>
    public static string Buildings(int z, int x, int y)
    {
        var features = new JsonArray();
        string key = z + "/" + x + "/" + y;
        int count = 3 + (int)(Hash(key) % 6);
        for (int i = 0; i < count; i++)
        {
            string k = key + "/" + i;
            double cx = 0.1 + 0.8 * Frac(Hash(k + "x")), cy = 0.1 + 0.8 * Frac(Hash(k + "y"));
            double hw = 0.01 + 0.04 * Frac(Hash(k + "w")), hh = 0.01 + 0.04 * Frac(Hash(k + "h"));
            features.Add(new JsonObject
            {
                ["type"] = "Feature",
                ["geometry"] = new JsonObject
                {
                    ["type"] = "Polygon",
                    ["coordinates"] = new JsonArray(Ring(Lon(x + cx - hw, z), Lat(y + cy + hh, z), Lon(x + cx + hw, z), Lat(y + cy - hh, z)))
                },
                ["properties"] = new JsonObject { ["height"] = 5 + (int)(Hash(k + "z") % 36) }
            });
        }
        return new JsonObject { ["type"] = "FeatureCollection", ["features"] = features }.ToJsonString(Geo.JsonOptions);
    }
}
