/*
 * Finds the map tiles covering a bounding box or closed ring of longitude/latitude points, merging
 * full 2×2 blocks into parents down to minZoom. lineCover walks the ring's edges at maxZoom,
 * flagging boundary tiles in a shared hash keyed by toID and returning the tiles where an edge
 * enters a new row; polygonCover pairs those per row to add interior tiles, boundary tiles are
 * appended from the hash, and mergeTiles collapses blocks level by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class TilePoint{
    
   public double x { get; set; }
   public double y { get; set; }
   public TilePoint(double x1,double y1) {x=x1;y=y1; }
}
public class Polygon {
    public double w { get; set; }
    public double s { get; set; }
    public double e { get; set; }
    public double n { get; set; }
    
       
     public Polygon(double w1,double s1,double e1,double n1){
		w=w1;s=s1;e=e1;n=n1;
	}
     public Polygon(List<double> bbox){
		w=bbox[0];s=bbox[1];e=bbox[2];n=bbox[3];
	}
	/// <summary>
	/// Returns a closed five-point ring, (w,s),(w,n),(e,n),(e,s),(w,s), so walking consecutive
	/// pairs covers all four edges.
	/// </summary>
	public List<List<double>> GetCoordinates(){
		var box = new List<double>(){w,s,e,n};	
		var coords = new List<List<double>>();
		coords.Add(new List<double>{box[0],box[1]});
		coords.Add(new List<double>{box[0],box[3]});
		coords.Add(new List<double>{box[2],box[3]});
		coords.Add(new List<double>{box[2],box[1]});
		coords.Add(new List<double>{box[0],box[1]});
		return coords;
	}

    
}

public class Tile
{
     public double x { get; set; }
     public double y { get; set; }
     public double z { get; set; }
	 private string _quadkey;
    public Tile(double x1,double y1,double z1) {
 	x=x1;y=y1;z=z1;
 }
	/// <summary>
	/// One digit per zoom level from the highest bit down, the x bit plus twice the y bit: x=3,
	/// y=1, z=2 gives "13". The result is cached after the first call, so later changes to x, y or
	/// z are not reflected.
	/// </summary>
	public string QuadKey()
	{
		if(_quadkey!=null){
			return _quadkey;
		}
		else{
			_quadkey=string.Empty;
			for (var i = (int)z; i > 0; i--) {
				var digit = 0;
				var mask = 1 << (i- 1);
				if ((int.Parse(x.ToString()) & mask) != 0) digit++;
				if ((int.Parse(y.ToString())& mask) != 0) digit += 2; 
				_quadkey+=digit.ToString();
			}
			return _quadkey;
		}
	}
}

public class TileCover
{
	private double d2r=Math.PI *2/360;
    private double r2d=360/(Math.PI *2);

	public TileCover(){}

	public List<Tile> getTiles(List<double> bbox,int  minZoom,int maxZoom){
		var poly=new Polygon(bbox);
		return getTiles(poly.GetCoordinates(),minZoom,maxZoom);
	}

	public List<Tile> getTiles(List<List<double>> coords, int minZoom,int maxZoom) {
		
        var tileHash =  new Dictionary<string,bool>();
        var tiles = new List<Tile>();
        polygonCover(ref tileHash,ref tiles, coords, maxZoom);
        if(minZoom!=maxZoom){
		// Only interior tiles are listed at this point; the loop below flags just those so
		// mergeTiles sees them beside the boundary tiles already in the hash.
		var count=tiles.Count;
        appendHashTiles(ref tileHash,ref tiles);

        for(var i = 0; i < count; i++) {
			var tile=tiles[i];
            tileHash[toID(tile.x,tile.y,tile.z)]=true;
            
        }
        return mergeTiles(ref tileHash,ref tiles, minZoom, maxZoom);
        }
        appendHashTiles(ref tileHash,ref tiles);
        return tiles;
    }
	
    public List<Tile> mergeTiles(ref Dictionary<string,bool> tileHash,ref List<Tile> tiles , int minZoom, int maxZoom) {
        var result = new List<Tile>();

        for(var z = maxZoom; z > minZoom; z--) {
            var tilesAtZ = new Dictionary<string,bool>();
            var upTiles = new List<Tile>();
            for(var i = 0; i < tiles.Count; i++) {
                var tile=tiles[i];
                // An even x and y marks a block's top-left tile; it merges only if its three
                // siblings are flagged at this zoom.
                if(tile.x % 2 == 0 && tile.y % 2 == 0) {
                    var right = toID(tile.x + 1, tile.y, z);
                    var bottom = toID(tile.x, tile.y + 1, z);
                    var bottomRight = toID(tile.x + 1, tile.y + 1, z);
                    if(tileHash.ContainsKey(right) && tileHash[right] && tileHash.ContainsKey(bottom) && tileHash[bottom] && tileHash.ContainsKey(bottomRight) && tileHash[bottomRight]) {
                        tileHash[toID(tile.x, tile.y, tile.z)] = false;
                        tileHash[right] = false;
                        tileHash[bottom] = false;
                        tileHash[bottomRight] = false;
                        // Halving is exact here, e.g. (4,6) at zoom 5 becomes (2,3) at zoom 4;
                        // parents at minZoom go straight to the result.
                        var up = new Tile(tile.x / 2, tile.y / 2, z - 1);
                        if(z - 1 == minZoom) {
                            result.Add(up);
                        }
                        else {
                            tilesAtZ[toID(tile.x / 2, tile.y / 2, z - 1)] = true;
                            upTiles.Add(up);
                        }
                    }
                }
            }
            // Tiles still flagged were not absorbed into a parent and stay at their zoom.
            for(var i2 = 0; i2 < tiles.Count; i2++) {
				 var tile=tiles[i2];
                if(tileHash[toID(tile.x, tile.y, tile.z)])
                    result.Add(tile);
            }
            tileHash = tilesAtZ;
            tiles = upTiles;
        }

        return result;
    }
	
	public void polygonCover(ref Dictionary<string,bool> tileHash,ref List<Tile> tileArray, List<List<double>> geom,int zoom) {
        var intersections = new List<TilePoint>();
        var ringTiles = lineCover(ref tileHash,geom, zoom);
        for(int pos = 0, len = ringTiles.Count, i = len - 1; pos < len; i = pos++) {
            var next = (pos + 1) % len;
			var y=ringTiles[pos].y;
            // Keeps a crossing only when its row lies strictly between its ring neighbours' rows,
            // so rows the ring merely touches do not start or end a span.
            if(y > ringTiles[i].y || y > ringTiles[next].y) {
                if(y < ringTiles[i].y || y < ringTiles[next].y) {
                    if(y != ringTiles[next].y) {
                        // adding intersection;
						intersections.Add(ringTiles[pos]);
                    }
                }
            }
        }
        // Sorted by row then column, consecutive pairs bound one interior span on a row.
        intersections = intersections.OrderBy(l => l.y).ThenBy(l => l.x).ToList();
		 for( int i=0;i<intersections.Count;i+=2){
           var y = intersections[i].y;
            // Fills columns strictly between the pair, skipping flagged boundary tiles.
            for( double x = intersections[i].x + 1; x < intersections[i + 1].x; x++) {
                var id = toID(x, y, zoom);
                if(!tileHash.ContainsKey(id) || !tileHash[id]) {
                    tileArray.Add(new Tile(x, y, zoom));
                }
            }
        }
    }
	

 
    public void appendHashTiles(ref Dictionary<string,bool> hash, ref List<Tile> tiles) {
       var keys = hash.Keys;
        foreach(string key in keys) {
           
            tiles.Add(fromID(key));
        }
    }

  
    /// <summary>
    /// Walks each edge tile by tile at maxZoom and flags every tile visited. Tiles reached on a new
    /// row are recorded as crossings.
    /// </summary>
    public List<TilePoint> lineCover(ref Dictionary<string,bool> tileHash, List<List<double>> coords, int maxZoom) {
        var prevX=double.MinValue;
        var prevY=double.MinValue;
        var y = double.MinValue;
        var intersections = new List<TilePoint>();
        for(int i = 0; i < coords.Count-1; i++) {
            var a = pointToTileFraction(coords[i][0], coords[i][1], maxZoom);
            var b = pointToTileFraction(coords[i + 1][0], coords[i + 1][1], maxZoom);
            var x0 = a.x;
            var y0 = a.y;
            var x1 = b.x;
            var y1 = b.y;
            var dx = x1 - x0;
            var dy = y1 - y0;
            if(dy == 0 && dx == 0)
                continue;
            var sx = dx > 0 ? 1 : -1;
            var sy = dy > 0 ? 1 : -1;

            // Grid traversal: the tMax values are the fraction of the segment travelled before the
            // next column or row line, the tDelta values the fraction per tile; an axis without
            // movement gets int.MaxValue and is never stepped.
            var x = Math.Floor(x0);
            y = Math.Floor(y0);
            var tMaxX = dx != 0 ? Math.Abs(((dx > 0 ? 1 : 0) + x - x0) / dx) : int.MaxValue;
            var tMaxY = dy != 0 ? Math.Abs(((dy > 0 ? 1 : 0) + y - y0) / dy) : int.MaxValue;

            var tDeltaX = Math.Abs(sx / dx);
            var tDeltaY = Math.Abs(sy / dy);

            // Consecutive segments share an endpoint, so the start tile is recorded only if it
            // differs from the last tile visited.
            if (x != prevX || y != prevY) { // Fix double counting;
                tileHash[toID(x, y, maxZoom)] = true;
                if (y != prevY) {
                    intersections.Add(new TilePoint(x, y));
                }
                prevX = x;
                prevY = y;
            }

            // Steps to the nearer grid line until both lie past the segment end.
            while(tMaxX < 1 || tMaxY < 1) {
                if(tMaxX < tMaxY) {
                    tMaxX += tDeltaX;
                    x += sx;
                }
                else {
                    tMaxY += tDeltaY;
                    y += sy;
                }
                tileHash[toID(x, y, maxZoom)] = true;
                if(y != prevY) {
                    intersections.Add(new TilePoint(x, y));
                }
                prevX = x;
                prevY = y;
            }
        }

        // When the walk ends on its starting row, the last crossing repeats the first and is
        // dropped.
        if(intersections.Count > 0 && y == intersections[0].y)
            intersections.RemoveAt(intersections.Count -1);
        return intersections;
    }
    
    /// <summary>
    /// Converts degrees to fractional Web Mercator tile coordinates; lon 0, lat 0 at z=1 gives
    /// (1,1), the corner shared by all four tiles.
    /// </summary>
    public Tile pointToTileFraction(double lon,double lat, double z) {
        var sin = Math.Sin(lat * d2r);
        var z2 =Math.Pow(2, z);
        var x = z2 * (lon / 360 + .5);
        var y = z2 * (.5 - 0.25 * Math.Log((1 + sin) / (1 - sin)) / Math.PI);
        return new Tile(x, y, z);
    }
    
    /// <summary>
    /// Packs z into the low five bits; x=3, y=1, z=2 gives dim 8 and ID (8·1+3)·32+2 = 354.
    /// </summary>
    public string toID(double x, double y, double z) {
        var dim = 2 * (1 << (int)z);
        return (((dim * y + x) * 32) + z).ToString();
    }
    
 
    /// <summary>
    /// Reverses toID: 354 gives z=2, then 11 splits into x=3 and y=1; exact round trips need whole
    /// x and y.
    /// </summary>
    public Tile fromID(string key) {
        double id=long.Parse(key);
        var z = (int)(id % 32);
        var dim = 2 * (1 << z);
        var xy = (id - z) / 32;
        var x = (int)(xy % dim);
        var y = (int)((xy - x) / dim) % dim;
        return new Tile(x, y, z);
    }
}
