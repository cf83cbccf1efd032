/*
 * Exercises the game library's pieces one at a time: tile covers and tile ids, building meshes,
 * ear triangulation, point-in-polygon, the geo-to-map projection, text validators with their
 * message box, the area dictionary, and value generators. The tile helpers turn tile coordinates
 * into degrees and compare tile sets as sorted "z/x/y" strings, so the order that getTiles returns
 * does not matter. Tests that touch the engine call Engine.Reset first, because objects and frames
 * live in static state shared across tests.
 */
using DrasaNia;
using Gamelogic;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    // A zoom-18 tile near the map's home; x0 and y0 are multiples of 4, so 2x2 and 4x4 groups align.
    const int Z = 18, X0 = 134632, Y0 = 86148;

    /// <summary>
    /// Web Mercator tile edges: Lon(x) is x / 2^z * 360 - 180, so x = 2^(z-1) gives 0; Lat(y) is
    /// atan(sinh(pi * (1 - 2y / 2^z))) in degrees, so y = 0 gives about 85.05 and y = 2^(z-1) gives
    /// 0.
    /// </summary>
    static double Lon(double x, int z) => x / (1 << z) * 360 - 180;
    static double Lat(double y, int z) => Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / (1 << z)))) * 180 / Math.PI;

    // The bbox (w, s, e, n) of a block of w x h tiles from (x, y), inset so no edge lies on a tile line.
    static List<double> Box(int x, int y, int w, int h, int z = Z) =>
        new List<double> { Lon(x + 0.1, z), Lat(y + h - 0.1, z), Lon(x + w - 0.1, z), Lat(y + 0.1, z) };

    /// <summary>
    /// Duplicates stay in the joined string, so an equal comparison with Block also proves each
    /// tile comes back once.
    /// </summary>
    static string Keys(IEnumerable<Tile> tiles) =>
        string.Join(" ", tiles.Select(t => $"{t.z}/{t.x}/{t.y}").OrderBy(s => s));

    /// <summary>
    /// Every tile of the w x h block, in the same sorted key form as Keys.
    /// </summary>
    static string Block(int x, int y, int w, int h, int z = Z) =>
        string.Join(" ", (from i in Enumerable.Range(x, w) from j in Enumerable.Range(y, h) select $"{z}/{i}/{j}").OrderBy(s => s));

    [Fact]
    public void TileCover_FourByThreeBoxGivesEveryTileOnce()
    {
        // Min and max zoom are both Z, so no merging can happen and all 4 x 3 = 12 tiles must be
        // listed.
        var tiles = new TileCover().getTiles(Box(X0, Y0, 4, 3), Z, Z);
        Assert.Equal(12, tiles.Count);
        Assert.Equal(Block(X0, Y0, 4, 3), Keys(tiles));
    }

    [Fact]
    public void TileCover_MergesOnlyCompleteAlignedGroupsDownToMinZoom()
    {
        var cover = new TileCover();
        // X0 and Y0 are even, so the 2x2 block from them has one parent at Z - 1: 134632 / 2 =
        // 67316 and 86148 / 2 = 43074.
        Assert.Equal($"{Z - 1}/{X0 / 2}/{Y0 / 2}", Keys(cover.getTiles(Box(X0, Y0, 2, 2), Z - 1, Z)));
        // Shifted by one tile, no group of four siblings is complete.
        Assert.Equal(Block(X0 + 1, Y0 + 1, 2, 2), Keys(cover.getTiles(Box(X0 + 1, Y0 + 1, 2, 2), Z - 1, Z)));
        // 4x3: the two upper rows merge into two parents, the third row stays at Z.
        Assert.Equal(Keys(new[] { new Tile(X0 / 2, Y0 / 2, Z - 1), new Tile(X0 / 2 + 1, Y0 / 2, Z - 1) }) + " " + Block(X0, Y0 + 2, 4, 1),
            Keys(cover.getTiles(Box(X0, Y0, 4, 3), Z - 1, Z)));
        // Two levels: the four parents of a 4x4 block merge again.
        Assert.Equal($"{Z - 2}/{X0 / 4}/{Y0 / 4}", Keys(cover.getTiles(Box(X0, Y0, 4, 4), Z - 2, Z)));
    }

    [Fact]
    public void Tile_QuadKeyAndIdRoundTrip()
    {
        // One digit per level, most significant bit first, digit = xbit + 2 * ybit: x = 3 is 011
        // and y = 5 is 101, giving 0+2, 1+0, 1+2, that is "213".
        Assert.Equal("213", new Tile(3, 5, 3).QuadKey());
        var cover = new TileCover();
        Assert.Equal("610", cover.toID(3, 2, 2));
        // fromID must invert toID for a zoom-18 tile away from the block's corner.
        var back = cover.fromID(cover.toID(X0 + 3, Y0 + 1, Z));
        Assert.Equal((X0 + 3.0, Y0 + 1.0, (double)Z), (back.x, back.y, back.z));
    }

    /// <summary>
    /// Twice the signed area of triangle abc, from the cross product of b - a and c - a; for (0,0),
    /// (2,0), (0,2) it is 4, an area of 2.
    /// </summary>
    static float Area2(Vector2 a, Vector2 b, Vector2 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

    // As WWWManager parses a footprint (closing vertex repeated) and MeshBuildingGenerator sets heights.
    static FeatureData Footprint(IEnumerable<Vector3> corners) =>
        new FeatureData { polyData = corners.Select((v, i) => new PolygonData { vertexPos = v, vertexID = i }).ToList(), height = 3f, baseHeight = 0.1f };

    // The area in XZ that the mesh's first two triangles (the roof of a four-cornered footprint) cover.
    static float RoofArea(Vector3[] v, int[] t) =>
        Enumerable.Range(0, 2).Sum(k => Math.Abs(Area2(v[t[3 * k]].To2DXZ(), v[t[3 * k + 1]].To2DXZ(), v[t[3 * k + 2]].To2DXZ()))) / 2;

    [Fact]
    public void GenerateBuildingMesh_RaisesRoofOverFootprintAndClosesWalls()
    {
        // A 2x2 square with the first corner repeated at the end, as a parsed footprint closes its
        // ring.
        var corners = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 2), new Vector3(0, 0, 2), new Vector3(0, 0, 0) };
        var mesh = Footprint(corners).GenerateBuildingMesh();

        var v = mesh.vertices;
        // The closing vertex is dropped: 4 roof vertices plus the 4 base vertices.
        Assert.Equal(8, v.Length);
        for (int i = 0; i < 4; i++)
        {
            Assert.True(v[i].y > 0 && v[i].y == v[0].y, "roof ring raised to one level");
            // Base vertex i + 4 sits directly under roof vertex i, at height 0.
            Assert.Equal(new Vector3(v[i].x, 0, v[i].z), v[i + 4]);
            Assert.Equal(corners[i].To2DXZ(), v[i].To2DXZ());
        }
        var t = mesh.triangles;
        // Two roof triangles (6 indices) plus two triangles for each of the 4 walls (24).
        Assert.Equal(2 * 3 + 4 * 6, t.Length);
        // The roof (first two triangles) lies on the top ring and covers the 2x2 square once.
        Assert.All(t.Take(6), i => Assert.InRange(i, 0, 3));
        // Two non-overlapping triangles over the 2x2 square sum to 4; the last argument is the
        // decimal precision.
        Assert.Equal(4f, RoofArea(v, t), 4);
        // Each wall is the quad between edge (e, e+1) on both rings, split along a diagonal.
        for (int e = 0; e < 4; e++)
        {
            // Wall e takes indices 6 + 6e to 6 + 6e + 5, split into its two triangles a and b.
            var (a, b) = (t.Skip(6 + 6 * e).Take(3).ToArray(), t.Skip(9 + 6 * e).Take(3).ToArray());
            // At e = 3 the modulo wraps the next corner back to 0 and 4.
            Assert.Equal(new HashSet<int> { e, (e + 1) % 4, e + 4, (e + 1) % 4 + 4 }, a.Union(b).ToHashSet());
            var shared = a.Intersect(b).OrderBy(i => i).ToArray();
            // The shared edge joins a top vertex to a base vertex not below it; for e = 0 that is
            // {0, 5} or {1, 4}, never the vertical {0, 4}.
            Assert.True(shared.Length == 2 && shared[0] < 4 && shared[1] >= 4 && shared[1] - 4 != shared[0], "split along a diagonal");
        }

        // A corner repeated 0.005 off is the same corner: the roof still covers the square once.
        var near = corners.Take(2).Append(new Vector3(2, 0, 0.005f)).Concat(corners.Skip(2)).ToList();
        // The near-duplicate makes six input points, yet still only 8 vertices, so it is merged
        // with (2, 0, 0).
        var nearMesh = Footprint(near).GenerateBuildingMesh();
        Assert.Equal(8, nearMesh.vertices.Length);
        Assert.Equal(4f, RoofArea(nearMesh.vertices, nearMesh.triangles), 4);
    }

    [Fact]
    public void Triangulator_ConcavePolygonGivesNonOverlappingEars()
    {
        // An L of area 3, listed counter-clockwise and clockwise (the winding fix).
        var l = new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
        // Both windings must give the same covered area.
        foreach (var points in new[] { l, l.Reverse().ToArray() })
        {
            var idx = new Triangulator(points).Triangulate();
            // A simple polygon of n points gives n - 2 triangles: 6 points, 4 triangles, 12
            // indices.
            Assert.Equal(3 * (points.Length - 2), idx.Length);
            float area = 0;
            for (int k = 0; k < idx.Length; k += 3)
                area += Math.Abs(Area2(points[idx[k]], points[idx[k + 1]], points[idx[k + 2]])) / 2;
            // Overlapping ears would push the summed area above the L's 3.
            Assert.Equal(3f, area, 4);
        }
    }

    [Theory]
    [InlineData(3f, 1f, true)]     // in the first fan triangle
    [InlineData(1.5f, 3.5f, true)]   // only in the second fan triangle
    [InlineData(5f, 0.5f, false)]
    [InlineData(2f, 0f, true)]       // on an edge
    public void IsInsidePoly_ConvexQuad(float x, float y, bool inside)
    {
        // A convex quad listed counter-clockwise; the fan triangles are (0,0),(4,0),(5,3) and
        // (0,0),(5,3),(1,4).
        var quad = new[] { new Vector2(0, 0), new Vector2(4, 0), new Vector2(5, 3), new Vector2(1, 4) };
        // The (2, 0) case lies on the bottom edge and must count as inside.
        Assert.Equal(inside, Geometry.IsInsidePoly(new Vector2(x, y), quad));
    }

    [Fact]
    public void GeoToUnityMap_ProjectsAroundReferenceAndBack()
    {
        // Clears objects left by earlier tests in the static engine state.
        Engine.Reset();
        var go = new GameObject("map");
        var nav = go.AddComponent<MapNav>();
        var map = go.AddComponent<GeoToUnityMap>();
        var reference = new GeoLocation(4.89f, 52.37f);
        // Both Reset calls return enumerators that are stepped to the end here rather than run
        // over frames; map.Reset's callback sets done when it finishes.
        var fix = nav.Reset(true, reference);
        while (fix.MoveNext()) { }
        var done = false;
        var e = map.Reset(() => done = true);
        while (e.MoveNext()) { }
        Assert.True(done);

        // The reference location itself projects to the map origin.
        var origin = map[reference];
        Assert.Equal(0f, origin.x, 2);
        Assert.Equal(0f, origin.z, 2);
        // 0.01 degree east is 0.01 * 20037508.34 / 18000 units east.
        Assert.Equal(11.132f, map[new GeoLocation(4.90f, 52.37f)].x, 2);
        // map[GeoLocation] gives a map position and map[Vector3] turns it back; the round trip
        // must land within 1e-4 degree.
        foreach (var p in new[] { new GeoLocation(4.90f, 52.38f), new GeoLocation(4.87f, 52.36f) })
        {
            var back = map[map[p]];
            Assert.InRange(back.Longitude - p.Longitude, -1e-4f, 1e-4f);
            Assert.InRange(back.Lattitude - p.Lattitude, -1e-4f, 1e-4f);
        }
    }

    // The part of the Main scene that validators use: Managers + GUIManager with its message box.
    static MessageBox MessageScene()
    {
        // The scene builder runs only when LoadScene loads "V", which is when box is assigned; one
        // 0.02 s frame then runs before the box is returned.
        Engine.Reset();
        MessageBox box = null;
        Engine.RegisterScene("V", () =>
        {
            var gui = new GameObject("GUI").AddComponent<GUIManager>();
            new GameObject("Managers").AddComponent<Managers>().guiManager = gui;
            // Objects that start inactive, so a test can see the message box being shown.
            GameObject Hidden(string name) { var o = new GameObject(name); o.SetActive(false); return o; }
            box = Hidden("MessageBox").AddComponent<MessageBox>();
            box.label = new GameObject("Label").AddComponent<UILabel>();
            gui.messageBox = box;
            gui.loadingScreen = new GameObject("Loading");
            gui.areaSelector = Hidden("AreaSelector").AddComponent<MapIconAnimator>();
            gui.popupMenu = Hidden("Popup").AddComponent<PopupWidget>();
            gui.raidBarGameObject = Hidden("RaidBar");
            gui.raidBarGameObject.AddComponent<RaidBar>();
        });
        Engine.LoadScene("V");
        Engine.Tick(0.02f);
        return box;
    }

    [Fact]
    public void Validators_AcceptWithinBoundsAndShowTheirError()
    {
        var box = MessageScene();
        var nick = new StringLengthValidator("Nick name", 4, 100);
        // Both bounds are inclusive: 4 and 100 characters pass, while 3 and 101 fail below.
        Assert.True(nick.Validate("abcd"));
        Assert.True(nick.Validate(new string('x', 100)));
        // A passing check leaves the message box hidden.
        Assert.False(box.gameObject.activeSelf);

        void Fails(StringValidator validator, string input, string message)
        {
            // Clears the label first, so the compared text is the one this call wrote.
            box.label.text = "";
            Assert.False(validator.Validate(input));
            Assert.Equal(message, box.label.text);
            Assert.True(box.gameObject.activeSelf);
        }
        Fails(nick, "abc", "Nick name must be at least 4 characters");
        Fails(nick, new string('x', 101), "Nick name must be at most 100 characters");
        Assert.True(new EmailValidator("Email").Validate("a@b.c"));
        Fails(new EmailValidator("Email"), "ab.c", "Not a valid email adress.");
        Assert.True(new NonEmptyValidator("Team name").Validate("T"));
        Fails(new NonEmptyValidator("Team name"), "", "Team name cannot be empty");

        var compound = new CompoundValidator("Team name");
        compound.Add(new NonEmptyValidator("Team name"));
        compound.Add(new StringLengthValidator("Team name", 4, 10));
        Assert.True(compound.Validate("Team"));
        // The length check would overwrite the message if it ran after the first failure.
        Fails(compound, "", "Team name cannot be empty");
        // A non-empty input that is too short passes the first check and fails the length check.
        Fails(compound, "abc", "Team name must be at least 4 characters");
    }

    [Fact]
    public void DictionaryGrid_FindsAreasByIdAndAddsThroughSetter()
    {
        // Plain strings are converted to StringPoint keys.
        var grid = new DictionaryGrid(new StringPoint[] { "120", "121" });
        var area = grid["120"];
        Assert.NotNull(area);
        // A key built from a different string instance with the same text finds the same area, so
        // keys compare by value.
        Assert.Same(area, grid[new StringPoint(string.Concat("12", "0"))]);
        // An unknown id gives null rather than throwing.
        Assert.Null(grid["999"]);

        var added = new Area { id = "122" };
        grid["122"] = added;
        Assert.Same(added, grid["122"]);
        Assert.Equal(new[] { "120", "121", "122" }, grid.Select(p => (string)p).OrderBy(s => s));
        Assert.Contains(added, grid.Values);
    }

    /// <summary>
    /// Counts up from next on each call; the non-generic Next returns the same value boxed.
    /// </summary>
    class Counter : IGenerator<int>
    {
        public int next;
        public int Next() => next++;
        object IGenerator.Next() => Next();
    }

    [Fact]
    public void Generators_BufferFilterAndBatch()
    {
        var counter = new Counter();
        // The buffer reads ahead 3 values: after returning 0 to 4 it already holds 5, 6 and 7.
        var buffer = new Gamelogic.Buffer<int>(counter, 3);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Enumerable.Range(0, 5).Select(_ => buffer.Next()));
        Assert.Equal(new[] { 5, 6, 7 }, buffer.PeekAll());

        // Values failing the predicate are skipped, so every third count comes through.
        var threes = new FilterGenerator<int>(new Counter(), n => n % 3 == 0);
        Assert.Equal(new[] { 0, 3, 6, 9 }, Enumerable.Range(0, 4).Select(_ => threes.Next()));

        // Add and Remove change the list that Next already returned, since first ends up as ["b"]
        // and the next call returns the same instance.
        var batch = new BatchGenerator<string>(new[] { "a" });
        var first = batch.Next();
        batch.Add("b");
        batch.Remove("a");
        Assert.Equal(new[] { "b" }, first);
        Assert.Same(first, batch.Next());
    }

    [Fact]
    public void Generators_FrequenciesFollowRepetitionAndRange()
    {
        // "a" is 3 of 5 entries (0.6) and "b" 1 of 5 (0.2); 10000 draws keep each share within
        // 0.03.
        var letters = new FrequencyElementGenerator<string>(new[] { "a", "b", "a", "c", "a" });
        var draws = Enumerable.Range(0, 10000).Select(_ => letters.Next()).ToList();
        Assert.InRange(draws.Count(d => d == "a") / 10000.0, 0.57, 0.63);
        Assert.InRange(draws.Count(d => d == "b") / 10000.0, 0.17, 0.23);

        var floats = new FrequencyFloatGenerator(new[] { 1f, 5f, 10f }, new[] { 1f, 3f, 2f });
        var values = Enumerable.Range(0, 10000).Select(_ => floats.Next()).ToList();
        // The sample is scaled by the frequency total (6): keys 1, 4, 6 put two thirds of it below element 5.
        Assert.InRange(values.Count(f => f < 5f) / 10000.0, 0.6, 0.73);
    }

    [Fact]
    public void BufferFilterGenerator_KeepsPredicateTrueOverBuffer()
    {
        // True when no two neighbours are equal; an empty or one-element sequence passes.
        Func<IEnumerable<int>, bool> noRepeat = b => b.Zip(b.Skip(1), (p, q) => p != q).All(ok => ok);
        // Four values buffered ahead, drawn evenly from 0, 1 and 2.
        var gen = new BufferFilterGenerator<int>(new FrequencyElementGenerator<int>(new[] { 0, 1, 2 }), 4, noRepeat);
        var outputs = new List<int>();
        for (int i = 0; i < 200; i++)
        {
            outputs.Add(gen.Next());
            // The buffer is refilled to 4 after each Next and still holds no repeat.
            Assert.Equal(4, gen.PeekAll().Count());
            Assert.True(noRepeat(gen.PeekAll()));
        }
        // The rule also holds across the 200 returned values, where the buffer's old front meets
        // the new values.
        Assert.True(noRepeat(outputs));
    }
}
