using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Gamelogic;

namespace DrasaNia
{
	[System.Serializable]
	public class FeatureData 
	{
		/// <summary>
		/// The height of the building feature
		/// </summary>
		public float height;

		/// <summary>
		/// The base height of the feature
		/// </summary>
		public float baseHeight;
	
		/// <summary>
		/// The point data for the feature
		/// </summary>
		public List<PolygonData> polyData;
	
		/// <summary>
		/// The generated mesh for this feature
		/// </summary>
		public Mesh generatedMesh;
	
		/// <summary>
		/// The height scale for the building
		/// </summary>
		private float heightScale;
	
		public Vector3 GetCentroid()
		{
			Vector3 centroid = Vector3.zero;
			
			for (int i=0; i<polyData.Count; ++i)
			{
				centroid += polyData[i].vertexPos;
			}
			
			// With an empty point list this divides by zero and gives a NaN centroid.
			centroid /= polyData.Count;
			
			return centroid;
		}
	
		/// <summary>
		/// Sets the height scale for the building
		/// </summary>
		/// <param name="heightScale">Height scale.</param>
		public void SetHeightScale(float heightScale)
		{
			this.heightScale = heightScale;
		}
	
		/// <summary>
		/// Removes any duplicate points in the point data
		/// </summary>
		/// <returns>The optimize point data.</returns>
		private List<PolygonData> OptimizePointData()
		{
			List<PolygonData> newPolyData = new List<PolygonData>();
			for (int i=0; i<polyData.Count; ++i)
			{
				PolygonData optimizedData = polyData[i];
				bool foundDuplicate = false;
				for (int j=0; j<newPolyData.Count; ++j)
				{
					// Points closer than 0.01 in XZ count as duplicates, as in the triangulation below,
					// so the roof's indices match the vertex rings.
					if ((optimizedData.vertexPos.To2DXZ() - newPolyData[j].vertexPos.To2DXZ()).magnitude < 0.01f)
					{
						foundDuplicate = true;
					}
				}
				
				if (!foundDuplicate)
				{
					newPolyData.Add(optimizedData);
				}
			}
		
			return newPolyData;
		}
	
		/// <summary>
		/// Generates the building features mesh.
		/// </summary>
		/// <returns>The building mesh.</returns>
		public Mesh GenerateBuildingMesh()
		{
			this.polyData = OptimizePointData();
		
			Mesh mesh = new Mesh(); 
			
			
			// Top ring first, then base ring, so index i and i + numBaseVerts are the same
			// footprint corner.
			List<Vector3> verts =  polyData.Select(t => t.vertexPos + Vector3.up * height * heightScale + Vector3.up * baseHeight).ToList();
			verts.AddRange(polyData.Select(t => t.vertexPos));
	
	
			int numBaseVerts = polyData.Count;
		
			List<Vector2> points = new List<Vector2>();
		
			for (int i=0; i < numBaseVerts; ++i)
			{
				bool isNew = true;
				foreach(Vector2 point in points)
				{
					// Points closer than 0.01 in XZ count as the same point; the flag is true when
					// no such point exists yet.
					if ((verts[i].To2DXZ() - (point)).magnitude < 0.01f)
					{
						isNew = false;
					}
				}
				
				if (isNew)
				{
					points.Add(verts[i].To2DXZ());
				}
			}
		
			Triangulator tr = new Triangulator(points.ToArray());
			int[] indices = tr.Triangulate();                
		
			List<int> tris = indices.ToList();
		
			// Each edge becomes two triangles between the top and base rings; the six indices
			// after this loop close the last edge back to corner 0.
			for (int i=0; i<numBaseVerts-1; ++i)
			{
				tris.Add(i + 0);
				tris.Add(i + 0 + numBaseVerts);
				tris.Add(i + 1 + numBaseVerts);
			
				tris.Add(i + 0);
				tris.Add(i + 1 + numBaseVerts);
				tris.Add(i + 1);
			}
		
			tris.Add(0+numBaseVerts-1);
			tris.Add(numBaseVerts-1+numBaseVerts);
			tris.Add(0+numBaseVerts);
			tris.Add(numBaseVerts-1);
			tris.Add(0+numBaseVerts);
			tris.Add(0);
		
			mesh.vertices = verts.ToArray();
			mesh.triangles = tris.ToArray();
		
			this.generatedMesh = mesh;
		
			return mesh;
		}
	}
}
