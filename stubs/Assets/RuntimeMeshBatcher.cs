// Stand-in for the runtime mesh batcher: it combines the meshes of every enabled Exportable in world
// space and writes them as FBX to SelectorHelper.lastExportPath, through an ASCII PLY that assimp converts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class RuntimeMeshBatcherController : MonoBehaviour
{
    public void CombineExportableMeshes()
    {
        var vertices = new List<string>();
        var faces = new List<string>();
        foreach (MeshFilter filter in Exportable.all.Where(e => e.isActiveAndEnabled).SelectMany(e => e.GetComponentsInChildren<MeshFilter>()))
        {
            Mesh mesh = filter.sharedMesh;
            if (mesh == null)
                continue;
            Vector3[] positions = mesh.vertices;
            Color[] colors = mesh.colors;
            var uvs = new List<Vector2>();
            mesh.GetUVs(0, uvs);
            int first = vertices.Count;
            for (int i = 0; i < positions.Length; i++)
            {
                Vector3 p = filter.transform.TransformPoint(positions[i]);
                Vector2 uv = i < uvs.Count ? uvs[i] : new Vector2(0, 0);
                Color32 c = i < colors.Length ? colors[i] : Color.white;
                vertices.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6} {7} {8}", p.x, p.y, p.z, uv.x, uv.y, c.r, c.g, c.b, c.a));
            }
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                int[] triangles = mesh.GetTriangles(s);
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                    faces.Add(string.Format("3 {0} {1} {2}", first + triangles[t], first + triangles[t + 1], first + triangles[t + 2]));
            }
        }

        string ply = Path.Combine(Directory.CreateTempSubdirectory().FullName, "export.ply");
        File.WriteAllLines(ply, new[]
        {
            "ply", "format ascii 1.0", "element vertex " + vertices.Count,
            "property float x", "property float y", "property float z", "property float s", "property float t",
            "property uchar red", "property uchar green", "property uchar blue", "property uchar alpha",
            "element face " + faces.Count, "property list uchar int vertex_indices", "end_header"
        }.Concat(vertices).Concat(faces));
        try
        {
            Assimp.Export(ply, SelectorHelper.lastExportPath, "-ffbxa");
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("{0} Export error: {1}", SelectorHelper.lastExportPath, e.Message));
        }
    }
}
