/*
 * Holds the height, slope and surface normal sampled for one alphamap cell, which
 * Prototype.IsSatisfied tests while the terrain is painted.
 */
using System;
using UnityEngine;

namespace TerraBrush
{
    [Serializable]
    public struct PointData
    {
        public float height;
        /// <summary>
        /// Terrain steepness at the cell, compared with minSlope and maxSlope.
        /// </summary>
        public float slope;
        public Vector3 normal;

        public PointData(float height, float slope, Vector3 normal)
        {
            this.height = height;
            this.slope = slope;
            this.normal = normal;
        }

        public override string ToString()
        {
            return String.Format("Height: {0}\nSlope: {1}\nNormal Direction: {2}", height, slope, normal);
        }
    }
}
