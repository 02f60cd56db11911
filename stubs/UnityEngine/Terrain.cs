// Stand-in for the Unity engine (UnityEngine): a terrain's heightmap and splat maps as data.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }

    public class SplatPrototype
    {
    }

    /// <summary>
    /// Heights are kept from 0 to 1 of size.y, indexed [y, x]. Alphamap layer i lives in texture
    /// i / 4, channel i % 4.
    /// </summary>
    public class TerrainData : Object
    {
        float[,] heights = new float[1, 1];
        SplatPrototype[] prototypes = new SplatPrototype[0];
        public Vector3 size = Vector3.one;
        /// <summary>
        /// This is a plain field here. Changing it does not resize splat maps that already exist,
        /// so set it before splatPrototypes. In Unity, setting alphamapResolution resizes them.
        /// </summary>
        public int alphamapResolution = 1;
        public Texture2D[] alphamapTextures = new Texture2D[0];

        public int heightmapResolution
        {
            get
            {
                return heights.GetLength(0);
            }
            set
            {
                // Any value is taken as given, and all heights start again at 0. Unity rounds the
                // resolution to a power of two plus one.
                heights = new float[value, value];
            }
        }

        public int heightmapWidth
        {
            get
            {
                return heightmapResolution;
            }
        }

        public int heightmapHeight
        {
            get
            {
                return heightmapResolution;
            }
        }

        public int alphamapWidth
        {
            get
            {
                return alphamapResolution;
            }
        }

        public int alphamapHeight
        {
            get
            {
                return alphamapResolution;
            }
        }

        public int alphamapLayers
        {
            get
            {
                return prototypes.Length;
            }
        }

        /// <summary>
        /// Setting them makes new splat maps with all the weight on layer 0.
        /// </summary>
        public SplatPrototype[] splatPrototypes
        {
            get
            {
                return prototypes;
            }
            set
            {
                prototypes = value;
                alphamapTextures = new Texture2D[(value.Length + 3) / 4];
                for (int i = 0; i < alphamapTextures.Length; i++)
                    alphamapTextures[i] = new Texture2D(alphamapResolution, alphamapResolution);
                var maps = new float[alphamapResolution, alphamapResolution, value.Length];
                for (int y = 0; y < alphamapResolution; y++)
                {
                    for (int x = 0; x < alphamapResolution; x++)
                        maps[y, x, 0] = 1;
                }
                SetAlphamaps(0, 0, maps);
            }
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
            {
                for (int x = 0; x < values.GetLength(1); x++)
                    heights[yBase + y, xBase + x] = values[y, x];
            }
        }

        public float GetHeight(int x, int y)
        {
            int last = heightmapResolution - 1;
            return heights[Mathf.Clamp(y, 0, last), Mathf.Clamp(x, 0, last)] * size.y;
        }

        /// <summary>
        /// The normal at the nearest height sample, from the slope to its neighbours.
        /// </summary>
        public Vector3 GetInterpolatedNormal(float u, float v)
        {
            int last = heightmapResolution - 1;
            int x = Mathf.RoundToInt(u * last), y = Mathf.RoundToInt(v * last);
            float cellX = size.x / last, cellZ = size.z / last;
            float dx = (GetHeight(x + 1, y) - GetHeight(x - 1, y)) / ((Math.Min(x + 1, last) - Math.Max(x - 1, 0)) * cellX);
            float dz = (GetHeight(x, y + 1) - GetHeight(x, y - 1)) / ((Math.Min(y + 1, last) - Math.Max(y - 1, 0)) * cellZ);
            return new Vector3(-dx, 1, -dz).normalized;
        }

        /// <summary>
        /// The normal's angle from straight up, in degrees.
        /// </summary>
        public float GetSteepness(float u, float v)
        {
            return (float)(Math.Acos(GetInterpolatedNormal(u, v).y) * 180 / Math.PI);
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var maps = new float[height, width, alphamapLayers];
            for (int layer = 0; layer < alphamapLayers; layer++)
            {
                Color[] block = alphamapTextures[layer / 4].GetPixels(x, y, width, height);
                for (int i = 0; i < block.Length; i++)
                    maps[i / width, i % width, layer] = block[i][layer % 4];
            }
            return maps;
        }

        public void SetAlphamaps(int x, int y, float[,,] maps)
        {
            int height = maps.GetLength(0), width = maps.GetLength(1);
            for (int layer = 0; layer < alphamapLayers; layer++)
            {
                Texture2D texture = alphamapTextures[layer / 4];
                Color[] block = texture.GetPixels(x, y, width, height);
                for (int i = 0; i < block.Length; i++)
                    block[i][layer % 4] = maps[i / width, i % width, layer];
                texture.SetPixels(x, y, width, height, block);
            }
        }
    }
}
