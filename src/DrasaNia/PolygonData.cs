/*
 * Serializable vertex position paired with its integer vertex id.
 */
using System;
using UnityEngine;

namespace DrasaNia
{
    [Serializable]
    public class PolygonData
    {
        public Vector3 vertexPos;
        public int vertexID;
    }
}
