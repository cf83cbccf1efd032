using System.Collections.Generic;
using System.Linq;
using Gamelogic;
using UnityEngine;

namespace DrasaNia
{
	/// <summary>
	/// Draws the area grid as one mesh with a quad per area, tinted by its state through the UVs,
	/// and answers which area holds a map point. A touch on the grid selects the area under it.
	/// </summary>
	public class MeshGridOverlay : GameBehaviour
	{
		/// <summary>
		/// Columns of the grid texture: unclaimed, human and evolved areas.
		/// </summary>
		private const float UnclaimedColumn = 0f;
		private const float HumanColumn = 1f / 3;
		private const float EvolvedColumn = 2f / 3;

		private readonly Dictionary<string, Vector2[]> quads = new Dictionary<string, Vector2[]>();
		private List<string> areaIds = new List<string>();

		public void CreateGrid(GameGrid grid, GeoToUnityMap map)
		{
			quads.Clear();
			var vertices = new List<Vector3>();
			var triangles = new List<int>();
			foreach (var area in grid.Areas)
			{
				var corners = area.cellGeoVertices.Select(v => map[v]).ToList();
				quads[area.id] = corners.Select(c => c.To2DXZ()).ToArray();
				int first = vertices.Count;
				vertices.AddRange(corners);
				triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
			}
			areaIds = grid.Areas.Select(a => a.id).ToList();
			var mesh = GetComponent<MeshFilter>().mesh;
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.triangles = triangles.ToArray();
			UpdateUVs(grid);
		}

		public void UpdateUVs(GameGrid grid)
		{
			var uv = new List<Vector2>();
			foreach (var id in areaIds)
			{
				var area = grid[id];
				float column = !area.Claimed ? UnclaimedColumn : area.ownerFaction == Faction.Human ? HumanColumn : EvolvedColumn;
				uv.Add(new Vector2(column, 0));
				uv.Add(new Vector2(column + 1f / 3, 0));
				uv.Add(new Vector2(column + 1f / 3, 1));
				uv.Add(new Vector2(column, 1));
			}
			GetComponent<MeshFilter>().mesh.uv = uv.ToArray();
		}

		public bool IsInArea(Area area, GeoLocation location, GeoToUnityMap map)
		{
			return IsInArea(area, map[location]);
		}

		public bool IsInArea(Area area, Vector3 position)
		{
			Vector2[] quad;
			return quads.TryGetValue(area.id, out quad) && Geometry.IsInsidePoly(position.To2DXZ(), quad);
		}

		/// <summary>
		/// The id of the area whose quad holds the X/Z point, or null.
		/// </summary>
		public string GetContainingPolygon(Vector2 position)
		{
			return quads.Where(q => Geometry.IsInsidePoly(position, q.Value)).Select(q => q.Key).FirstOrDefault();
		}

		public void OnClick()
		{
			if (!GUIManager.ShouldMapReceiveInput)
			{
				return;
			}
			var id = GetContainingPolygon(UICamera.lastWorldPosition.To2DXZ());
			if (id != null)
			{
				Game.OnClick(id);
			}
		}
	}
}
