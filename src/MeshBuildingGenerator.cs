/*
 * Builds one static mesh GameObject per feature under this object. It first destroys the objects
 * and meshes from the previous call, so each call replaces the whole building set.
 */
using System.Collections.Generic;
using DrasaNia;
using Gamelogic;
using UnityEngine;

public class MeshBuildingGenerator : Singleton<MeshBuildingGenerator>
{
    public Material buildingMaterial;
    public float heightScale;
    public float baseHeight;

    List<GameObject> buildingList;

    public void Awake()
    {
        buildingList = new List<GameObject>();

        // Treats any base height below 0.0001, including zero or negative inspector values, as
        // unset and uses 0.1.
        if (baseHeight < 0.0001f)
        {
            baseHeight = 0.1f;
        }
    }

    public void GenerateMeshWithData(List<FeatureData> featureInfo)
    {
        //clean up old generated meshes
        foreach (var building in buildingList)
        {
            var instanceMF = building.GetComponent<MeshFilter>();
            // Meshes created at runtime are not freed with their GameObject, so each one is
            // destroyed explicitly.
            Destroy(instanceMF.sharedMesh);
            Destroy(building);
        }

        buildingList.Clear();

        for (int i = 0; i < featureInfo.Count; i++)
        {
            GameObject building = new GameObject("Building " + i);

            building.layer = 8;
            building.isStatic = true;

            buildingList.Add(building);

            MeshFilter instanceMF = building.AddComponent<MeshFilter>();
            MeshRenderer instanceMR = building.AddComponent<MeshRenderer>();
            instanceMR.sharedMaterial = buildingMaterial;
            building.transform.parent = this.transform;

            // Every feature receives the same height scale, which multiplies its own height.
            featureInfo[i].SetHeightScale(heightScale);
            featureInfo[i].baseHeight = baseHeight;

            instanceMF.mesh.Clear();
            instanceMF.mesh = featureInfo[i].GenerateBuildingMesh();

            instanceMF.mesh.RecalculateNormals();
            instanceMF.mesh.RecalculateBounds();
            instanceMF.mesh.Optimize();
        }

    }
}
