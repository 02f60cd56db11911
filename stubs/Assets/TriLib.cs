// Stand-in for TriLib's model loader: assimp converts the model to OBJ, which is read into a
// GameObject with a child holding a MeshFilter and a MeshRenderer for each group. Only the options
// that SelectorHelper sets are kept; they change nothing here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TriLib
{
    public enum MaterialTransparencyMode { Alpha, Cutout, Fade }
    public enum MaterialShadingMode { Roughness, Specular }
    public enum AssimpMetadataType { }
    public enum AssetAdvancedPropertyClassNames { FBXImportDisableDiffuseFactor }

    public delegate void MetadataProcessed(AssimpMetadataType metadataType, uint metadataIndex, string metadataKey, object metadataValue);

    public class AssetAdvancedConfig
    {
        public AssetAdvancedPropertyClassNames Key;
        public object Value;

        public static AssetAdvancedConfig CreateConfig(AssetAdvancedPropertyClassNames key, bool value)
        {
            return new AssetAdvancedConfig { Key = key, Value = value };
        }
    }

    public class AssetLoaderOptions
    {
        public bool DontLoadCameras;
        public bool DontLoadLights;
        public bool UseLegacyAnimations;
        public bool DontGenerateAvatar;
        public RuntimeAnimatorController AnimatorController;
        public bool UseOriginalPositionRotationAndScale;
        public bool DisableAlphaMaterials;
        public MaterialTransparencyMode MaterialTransparencyMode;
        public MaterialShadingMode MaterialShadingMode;
        public bool AddAssetUnloader;
        public List<AssetAdvancedConfig> AdvancedConfigs = new List<AssetAdvancedConfig>();

        /// <summary>
        /// This stub returns a plain object, whereas TriLib's AssetLoaderOptions is a
        /// ScriptableObject made through ScriptableObject.CreateInstance.
        /// </summary>
        public static AssetLoaderOptions CreateInstance()
        {
            return new AssetLoaderOptions();
        }
    }

    public static class FileUtils
    {
        public static string GetFileExtension(string filename)
        {
            return Path.GetExtension(filename).ToLowerInvariant();
        }
    }

    public class AssetLoaderBase : IDisposable
    {
        /// <summary>
        /// The meshes that the last load read.
        /// </summary>
        public Mesh[] MeshData;
        /// <summary>
        /// This stub never calls the delegate, so no metadata is reported; TriLib calls it for each
        /// metadata entry of the loaded model.
        /// </summary>
        public MetadataProcessed OnMetadataProcessed;

        /// <summary>
        /// The body is empty in this stub; TriLib's Dispose releases the native scene that assimp
        /// loaded.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AssetLoader : AssetLoaderBase
    {
        public GameObject LoadFromMemoryWithTextures(byte[] fileBytes, string extension, AssetLoaderOptions options)
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "model" + extension);
            File.WriteAllBytes(file, fileBytes);
            return LoadFromFileWithTextures(file, options);
        }

        public GameObject LoadFromFileWithTextures(string filename, AssetLoaderOptions options)
        {
            string obj = Path.Combine(Directory.CreateTempSubdirectory().FullName, "model.obj");
            Assimp.Export(filename, obj, "-tri");
            var positions = new List<Vector3>();
            var colors = new List<Color>();
            var uvs = new List<Vector2>();
            var groups = new List<KeyValuePair<string, List<string[]>>>();
            foreach (string line in File.ReadLines(obj))
            {
                string[] part = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (part.Length == 0)
                    continue;
                Func<int, float> number = i => float.Parse(part[i], CultureInfo.InvariantCulture);
                if (part[0] == "v")
                {
                    positions.Add(new Vector3(number(1), number(2), number(3)));
                    colors.Add(part.Length >= 7 ? new Color(number(4), number(5), number(6)) : Color.white);
                }
                else if (part[0] == "vt")
                    uvs.Add(new Vector2(number(1), number(2)));
                else if (part[0] == "g" || (part[0] == "f" && groups.Count == 0))
                    groups.Add(new KeyValuePair<string, List<string[]>>(part[0] == "g" && part.Length > 1 ? part[1] : "mesh", new List<string[]>()));
                if (part[0] == "f")
                    groups.Last().Value.Add(part.Skip(1).ToArray());
            }

            var root = new GameObject(Path.GetFileNameWithoutExtension(filename));
            var meshes = new List<Mesh>();
            foreach (var group in groups.Where(g => g.Value.Count > 0))
            {
                var corners = new Dictionary<string, int>();
                var triangles = new List<int>();
                foreach (string corner in group.Value.SelectMany(face => face))
                {
                    if (!corners.ContainsKey(corner))
                        corners[corner] = corners.Count;
                    triangles.Add(corners[corner]);
                }
                var indices = corners.Keys.Select(c => c.Split('/')).ToArray();
                var mesh = new Mesh { name = group.Key };
                mesh.vertices = indices.Select(i => positions[int.Parse(i[0]) - 1]).ToArray();
                mesh.colors = indices.Select(i => colors[int.Parse(i[0]) - 1]).ToArray();
                mesh.SetUVs(0, indices.Select(i => i.Length > 1 && i[1] != "" ? uvs[int.Parse(i[1]) - 1] : new Vector2(0, 0)).ToList());
                mesh.triangles = triangles.ToArray();
                meshes.Add(mesh);
                // In this stub the MeshRenderer gets no material, unlike TriLib, which builds
                // materials and textures for the meshes it loads.
                var child = new GameObject(group.Key, typeof(MeshFilter), typeof(MeshRenderer));
                child.GetComponent<MeshFilter>().sharedMesh = mesh;
                child.transform.SetParent(root.transform);
            }
            MeshData = meshes.ToArray();
            return root;
        }
    }
}
