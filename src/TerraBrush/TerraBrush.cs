using System;
using System.Collections.Generic;
using System.Linq;
using TerraBrush.Undo;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace TerraBrush
{
    [ExecuteInEditMode]
    public class TerraBrush : MonoBehaviour
    {
        public delegate void ProgressDelegate(string title, string content, float progress);

        public UndoManager undoManager;
        public Prototype[] prototypes;
        public int[] prototypeOrder;
        public Texture2D[] backgrounds;
        public int currentTexture;
        public int currentBrush;
        public Terrain terrain;
        public Projector previewProjector;
        public int size = 50;
        public Texture2D[] splatTextures;
        private PointData[] points;
        public bool isPainting;

        [SerializeField]
        private float[] strengths;

        public bool generateData;
        public bool clearBeforePaint;

        public Prototype Current
        {
            get
            {
                return prototypes[currentTexture];
            }
        }

        public TerrainData TerrainData
        {
            get
            {
                return IsTerrainAssigned ? terrain.terrainData : null;
            }
        }

        public bool IsSplatmapAssigned
        {
            get
            {
                return IsTerrainAssigned
                    && splatTextures != null
                    && splatTextures.All(splat => splat != null)
                    && splatTextures.Length == (TerrainData.splatPrototypes.Length + 3) / 4;
            }
        }

        public bool IsTerrainDataValid
        {
            get
            {
                return IsTerrainAssigned
                    && points != null
                    && points.Length == (TerrainData.alphamapWidth * TerrainData.alphamapHeight);
            }
        }

        public bool IsTerrainAssigned
        {
            get
            {
                return terrain != null;
            }
        }

        public bool IsBrushAssigned
        {
            get
            {
                return strengths != null
                    && strengths.Length == size * size;
            }
        }

        public PointData GetPointData(int x, int y)
        {
            return points[(y * TerrainData.alphamapHeight) + x];
        }

        private IEnumerable<Point> GetNeighbors(int x, int y)
        {
            x = Mathf.Clamp(x, 0, TerrainData.alphamapWidth);
            y = Mathf.Clamp(y, 0, TerrainData.alphamapHeight);
            if (y < TerrainData.alphamapHeight - 1) // north
            {
                yield return new Point(x, y + 1);
                if (x > 0)
                {
                    yield return new Point(x - 1, y + 1);  // NW
                }
                if (x < TerrainData.alphamapWidth - 1)
                {
                    yield return new Point(x + 1, y + 1);  // NE
                }
            }
            if (y > 0) // south
            {
                yield return new Point(x, y - 1);
                if (x > 0)
                {
                    yield return new Point(x - 1, y - 1);  // SW
                }
                if (x < TerrainData.alphamapWidth - 1) // SE
                {
                    yield return new Point(x + 1, y - 1);
                }
            }
            if (x > 0) // west
            {
                yield return new Point(x - 1, y);
            }
            if (x < TerrainData.alphamapWidth - 1) // east
            {
                yield return new Point(x + 1, y);
            }
        }

        public void Start()
        {
            if (!Application.isEditor)
            {
                Destroy(this);
            }
        }

        public void OnDestroy()
        {
            StopPainting();
            DisposeProjector();
            points = new PointData[0];
        }

        public void StopPainting()
        {
            isPainting = false;
            points = new PointData[0];
            if (previewProjector != null)
            {
                previewProjector.enabled = false;
            }
        }

        public void StartPainting()
        {
            isPainting = true;
            if (IsSplatmapAssigned)
            {
                undoManager = new UndoManager(this, splatTextures);
            }
        }

        public void RestorePrototypeOrder()
        {
            prototypeOrder = new int[prototypes.Length];
            for (int i = 0; i < prototypeOrder.Length; i++)
            {
                prototypeOrder[i] = i;
            }
        }

        public void Initialize(ProgressDelegate reportProgress)
        {
            if (!IsTerrainAssigned)
            {
                return;
            }

            GeneratePrototypes();
            GenerateTerrainData(reportProgress);
            RestorePrototypeOrder();
        }

        public void GeneratePrototypes()
        {
            prototypes = new Prototype[TerrainData.alphamapLayers];
            for (int i = 0; i < prototypes.Length; i++)
            {
                prototypes[i] = new Prototype(i);
            }
        }

        private void GenerateTerrainData(ProgressDelegate reportProgress)
        {
            points = new PointData[TerrainData.alphamapHeight * TerrainData.alphamapWidth];
            for (int y = 0; y < TerrainData.alphamapHeight; y++)
            {
                for (int x = 0; x < TerrainData.alphamapWidth; x++)
                {
                    float normX = (float)x / TerrainData.alphamapWidth;
                    float normY = (float)y / TerrainData.alphamapHeight;
                    float height = TerrainData.GetHeight(Mathf.RoundToInt(normX * TerrainData.heightmapWidth), Mathf.RoundToInt(normY * TerrainData.heightmapHeight));
                    Vector3 normal = TerrainData.GetInterpolatedNormal(normX, normY);
                    float steepness = TerrainData.GetSteepness(normX, normY);

                    points[y * TerrainData.alphamapHeight + x] = new PointData(height, steepness, normal);
                }

                if (y % 20 == 0)
                {
                    float progress = (y + 1) / (float)TerrainData.alphamapHeight;
                    reportProgress("TerraBrush", "Building Terrain Data, Please Wait...", progress);
                }
            }
        }

        public void CreatePreviewProjector(Texture2D brushTexture, bool fullInitialization)
        {
            if (!fullInitialization)
            {
                SetProjectorSize();
                if (previewProjector.material == null)
                {
                    var mat = new Material(Shader.Find("Projector/TerraBrush"));
                    mat.shader.hideFlags = HideFlags.HideInInspector;
                    mat.hideFlags = HideFlags.HideAndDontSave;
                    mat.SetTexture("_ShadowTex", brushTexture);
                    mat.SetColor("_Color", new Color(0.2f, 0.7f, 1f));
                    previewProjector.material = mat;
                }
                else
                {
                    previewProjector.material.SetTexture("_ShadowTex", brushTexture);
                }

                return;
            }

            var projectorObject = new GameObject("TerraBrush Preview", typeof(Projector));
            projectorObject.hideFlags = HideFlags.HideInHierarchy;
            previewProjector = projectorObject.GetComponent<Projector>();
            previewProjector.farClipPlane = TerrainData.size.y + 100;
            previewProjector.orthographic = true;
            previewProjector.transform.Rotate(90, 0, 0);

            var material = new Material(Shader.Find("Projector/TerraBrush"));
            material.shader.hideFlags = HideFlags.HideInInspector;
            material.hideFlags = HideFlags.HideAndDontSave;
            material.SetTexture("_ShadowTex", brushTexture);
            material.SetColor("_Color", new Color(0.2f, 0.7f, 1f));

            SetProjectorSize();

            previewProjector.material = material;
        }

        public void SetProjectorSize()
        {
            if (IsTerrainAssigned)
            {
                previewProjector.orthographicSize = (size * (TerrainData.size.x / TerrainData.alphamapResolution)) / 2f;
            }
        }

        public void DisposeProjector()
        {
            if (previewProjector != null)
            {
                DestroyImmediate(previewProjector.material, true);
                DestroyImmediate(previewProjector.gameObject, true);
            }
        }

        public void LoadBrush(Texture2D brushTexture)
        {
            strengths = new float[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    strengths[y * size + x] = brushTexture.GetPixelBilinear((float)x / size, (float)y / size).a;
                }
            }
            CreatePreviewProjector(brushTexture, previewProjector == null);
        }

        public void Paint(Vector2 mousePosition)
        {
            Point p = new Point()
            {
                x = (int)(mousePosition.x * TerrainData.alphamapWidth),
                y = (int)(mousePosition.y * TerrainData.alphamapHeight)
            };
            int radius = size / 2;
            int offset = (size % 2);
            int x = Mathf.Clamp(p.x - radius, 0, TerrainData.alphamapWidth - 1);
            int y = Mathf.Clamp(p.y - radius, 0, TerrainData.alphamapHeight - 1);
            int xe = Mathf.Clamp(p.x + radius + offset, 0, TerrainData.alphamapWidth);
            int ye = Mathf.Clamp(p.y + radius + offset, 0, TerrainData.alphamapHeight);
            int w = xe - x;
            int h = ye - y;

            int mouseOffsetX = p.x - radius;
            int mouseOffsetY = p.y - radius;
            PaintRange(Current, x, y, w, h, mouseOffsetX, mouseOffsetY);
        }

        private void PaintRange(Prototype prototype, int x, int y, int width, int height, int mouseOffsetX = int.MinValue, int mouseOffsetY = int.MinValue, ProgressDelegate reportProgress = null, bool clearing = false)
        {
            // Load textures
            Color[][] splats = new Color[splatTextures.Length][];
            bool[] changedSplats = new bool[splatTextures.Length];
            for (int i = 0; i < splatTextures.Length; i++)
            {
                splats[i] = splatTextures[i].GetPixels(x, y, width, height);
            }

            int selected = prototype.texture;
            bool shouldCalculateStrength = mouseOffsetX != int.MinValue && mouseOffsetY != int.MinValue;

            int alphamapHeight = TerrainData.alphamapHeight;
            int alphamapLayers = TerrainData.alphamapLayers;

            // Update the textures' colors
            for (int dy = 0; dy < height; dy++)
            {
                for (int dx = 0; dx < width; dx++)
                {
                    int tx = x + dx;
                    int ty = y + dy;
                    float strength = 1f;
                    if (shouldCalculateStrength)
                    {
                        int strengthX = tx - mouseOffsetX;
                        int strengthY = ty - mouseOffsetY;
                        strength = strengths[(strengthY * size) + strengthX];
                    }

                    if (strength > float.Epsilon)
                    {
                        PointData pointdata = new PointData();
                        if (!clearing)
                        {
                            pointdata = points[(ty * alphamapHeight) + tx];
                        }
                        int pointIndex = (dy * width) + dx;

                        if (prototype.IsSatisfied(pointdata) || clearing)
                        {
                            float targetValue = 1;
                            if (!clearing)
                            {
                                targetValue = StrengthForPoint(prototype, pointdata);
                            }

                            int ti = selected / 4;
                            int tc = selected % 4;
                            float val = splats[ti][pointIndex][tc];
                            float previousValue = val;

                            if (val <= targetValue)
                            {
                                val = Math.Min(val + targetValue*strength, targetValue);
                                changedSplats[ti] = true;
                                splats[ti][pointIndex][tc] = val;
                                float dif = val - previousValue;

                                // Check other splatmaps for colors
                                for (int i = 0; i < alphamapLayers; i++)
                                {
                                    if (i != selected)
                                    {
                                        if (dif <= float.Epsilon) break;
                                        ti = i / 4;
                                        tc = i % 4;
                                        val = splats[ti][pointIndex][tc];
                                        if (val > float.Epsilon)
                                        {
                                            float abated = Math.Min(dif, val);
                                            dif -= abated;
                                            val = Math.Max(val - abated, 0);
                                            changedSplats[ti] = true;
                                            splats[ti][pointIndex][tc] = val;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (reportProgress != null && dy % 20 == 0)
                {
                    float progress = (dy + 1) / (float)height;
                    reportProgress("TerraBrush", "Painting Terrain, Please Wait...", progress);
                }
            }

            for (int i = 0; i < splatTextures.Length; i++)
            {
                if (changedSplats[i])
                {
                    splatTextures[i].SetPixels(x, y, width, height, splats[i]);
                    splatTextures[i].Apply(true);
                }
            }
        }

        private static float StrengthForPoint(Prototype prototype, PointData point)
        {
            float strength = 1f;
            if (prototype.heightControls)
            {
                if (point.height < prototype.minHeight)
                {
                    strength *= Mathf.Pow(1 - ((prototype.minHeight - point.height) / prototype.heightBlend), prototype.heightFalloff);
                }
                else if (point.height > prototype.maxHeight)
                {
                    strength *= Mathf.Pow(1 - ((point.height - prototype.maxHeight) / prototype.heightBlend), prototype.heightFalloff);
                }
            }

            if (prototype.slopeControls)
            {
                if (point.slope < prototype.minSlope)
                {
                    strength *= Mathf.Pow(1 - ((prototype.minSlope - point.slope) / prototype.slopeBlend), prototype.slopeFalloff);
                }
                else if (point.slope > prototype.maxSlope)
                {
                    strength *= Mathf.Pow(1 - ((point.slope - prototype.maxSlope) / prototype.slopeBlend), prototype.slopeFalloff);
                }
            }

            if (prototype.normalControls)
            {
                float normalBlendSize = prototype.normalBlendEnd - prototype.normalBlendStart;
                float normalStrength = 1f;
                switch (prototype.normalDirection)
                {
                    case Prototype.CardinalDirection.North:
                        normalStrength = (point.normal.z - prototype.normalBlendStart);
                        break;
                    case Prototype.CardinalDirection.South:
                        normalStrength = (-point.normal.z - prototype.normalBlendStart);
                        break;
                    case Prototype.CardinalDirection.East:
                        normalStrength = (point.normal.x - prototype.normalBlendStart);
                        break;
                    case Prototype.CardinalDirection.West:
                        normalStrength = (-point.normal.x - prototype.normalBlendStart);
                        break;
                }
                strength *= Mathf.Pow(Mathf.Clamp01(normalStrength / normalBlendSize), prototype.normalFalloff);
            }
            return Mathf.Clamp01(strength);
        }

        public void RefreshBasemaps()
        {
            TerrainData.SetAlphamaps(0, 0, TerrainData.GetAlphamaps(0, 0, 1, 1));
        }

        public void PaintWholeTerrain(ProgressDelegate paintWholeTerrainProgress, ProgressDelegate reportProgress)
        {
            if (IsSplatmapAssigned)
            {
                undoManager = new UndoManager(this, splatTextures);
            }

            if (generateData || !IsTerrainDataValid)
            {
                GenerateTerrainData(reportProgress);
            }

            undoManager.RecordState();

            if (clearBeforePaint)
            {
                PaintRange(prototypes[0], 0, 0, TerrainData.alphamapWidth, TerrainData.alphamapHeight, int.MinValue, int.MinValue, clearing: true);
            }

            foreach (Prototype prototype in prototypeOrder.Select(i => prototypes[i]).Where(prototype => prototype.enabled))
            {
                PaintRange(prototype, 0, 0, TerrainData.alphamapWidth, TerrainData.alphamapHeight, int.MinValue, int.MinValue, paintWholeTerrainProgress);
            }

            RefreshBasemaps();

            undoManager.RecordActionEnd();
        }

        public void ClearTerrain()
        {
            if (IsSplatmapAssigned)
            {
                undoManager = new UndoManager(this, splatTextures);
            }

            undoManager.RecordState();

            PaintRange(prototypes[0], 0, 0, TerrainData.alphamapWidth, TerrainData.alphamapHeight, int.MinValue, int.MinValue, clearing: true);

            undoManager.RecordActionEnd();
        }

        public Point GetSplatPosition(Vector2 mousePosition)
        {
            return new Point
            {
                x = Mathf.FloorToInt(mousePosition.x * TerrainData.alphamapWidth),
                y = Mathf.FloorToInt(mousePosition.y * TerrainData.alphamapHeight)
            };
        }
    }
}
