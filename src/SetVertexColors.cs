using UnityEngine;

public class SetVertexColors : MonoBehaviour 
{
	public Color color;

	// Use this for initialization
	public void Start () {
		
		UpdateColors();
	} //end Start
	
	public void UpdateColors()
	{
		MeshFilter meshFilter = this.GetComponent<MeshFilter>();
		// The colour array length must equal the vertex count for the mesh to accept it.
		Color[] newColors = new Color[meshFilter.mesh.vertexCount];
		
		for(int i = 0; i < newColors.Length; i++)
			newColors[i] = color;
		
		meshFilter.mesh.colors = newColors;
	} //end UpdateColors
} //end class
