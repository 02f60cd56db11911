/*
 * Lets a placed piece pick one cell of a 9x9 texture atlas and paint a vertical colour gradient.
 * It does this by giving its MeshFilter a private mesh copy whose UV channel 0 is shifted and
 * whose vertex colours are rewritten. GetShwifty does the work from desiredRow, desiredColumn and
 * the colour fields, and always starts from the original mesh's UVs so repeated calls do not add
 * up. Re-enabling a piece that was already shifted rebuilds its mesh copy after a delay. The
 * static methods save every piece to JSON and rebuild pieces from it, using
 * SelectorHelper.prefabDictionary to find prefabs by prefabName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;
using TriLib;
using RLD;
using RuntimeInspectorNamespace;

public class TestUVShift : MonoBehaviour
{    
    /// <summary>
    /// Key into SelectorHelper.prefabDictionary; set by SelectorHelper.Start on the prefab and
    /// copied into instances by Instantiate.
    /// </summary>
    public string prefabName;
    /// <summary>
    /// Source of the UVs every shift starts from; taken from the MeshFilter's shared mesh on first
    /// use.
    /// </summary>
    public Mesh originalMeshInst;
    public Mesh meshInst;
    public MeshFilter mf;
    public int currentColumn;
    public int currentRow;
    /// <summary>
    /// Allocated with the vertex count whenever GetShwifty builds a new mesh copy.
    /// </summary>
    Color[] colors;

    public int desiredColumn;
    public int desiredRow;
    public bool LastGrad;

    public Color desiredColor = Color.white;
    public Color bottomColor = Color.white;
    
    bool alreadyShwifted;
    /// <summary>
    /// Only ever receives this component's own instance ID, so it marks the first GetShwifty call.
    /// </summary>
    public HashSet<int> instanceIDs = new HashSet<int>();
    /// <summary>
    /// Every enabled instance; OnEnable and OnDisable add and remove it, with inList preventing
    /// double entries.
    /// </summary>
    static public List<TestUVShift> all = new List<TestUVShift>();
    
    bool inList = false;

    public float ExtraGradAmount;
    public float ExtraGradAmountTop;

    int numVerts;
    
    void OnEnable()
    {
        if (!inList)
        {
            inList = true;
            all.Add(this);
        }

        // A piece shifted before being disabled gets its mesh copy rebuilt 0.75 s after
        // re-enabling: 0.5 s here plus 0.25 s in DelayingReset.
        if (alreadyShwifted)
            StartCoroutine(DelayedReset());
    }

    void OnDisable()
    {
        if (inList)
        {
            inList = false;
            all.Remove(this);
        }
    }

    public IEnumerator DelayedReset()
    {
        yield return new WaitForSeconds(.5f);
        Reset();
    }

    [Button]
    public void Reset()
    {
        StartCoroutine(DelayingReset());
    }

    public IEnumerator DelayingReset()
    {
        yield return new WaitForSeconds(.25f);
        if (mf == null)
        {
            mf = GetComponentInChildren<MeshFilter>();
        }

        if (originalMeshInst == null)
        {
            originalMeshInst = mf.sharedMesh;
        }

        meshInst = null;

        if (originalMeshInst)
        {
            // This copy is not assigned to the MeshFilter, so the next GetShwifty finds it differs
            // from the shared mesh and makes its own copy.
            meshInst = Instantiate(originalMeshInst);
            numVerts = meshInst.vertexCount;
        }
    }

    [Button]
    public void GetShwifty(bool updateColor = false)
    {
        int instID = this.GetInstanceID();

        // First call only: finds the MeshFilter and original mesh and makes an initial copy.
        if (!instanceIDs.Contains(instID))
        {
            instanceIDs.Add(instID);
            if (mf == null)
            {
                mf = GetComponentInChildren<MeshFilter>();
            }
     
            if (originalMeshInst == null)
            {
                originalMeshInst = mf.sharedMesh;
            }
            
            meshInst = null;
            
            if (originalMeshInst)
            {
                meshInst = Instantiate(originalMeshInst);
                numVerts = meshInst.vertexCount;
            }
        }
        
        alreadyShwifted = true;

        if (mf == null)
        {
            mf = GetComponentInChildren<MeshFilter>();
        }

        if (originalMeshInst == null)
        {
            originalMeshInst = mf.sharedMesh;
        }
        List<Vector2> newUVs = new List<Vector2>();

        // Rebuilds the copy when none exists or the MeshFilter no longer shows it, such as on the
        // first call while sharedMesh is still the original; after the mf.mesh assignment at the
        // end, later calls reuse the same copy and colors array.
        if (meshInst == null || meshInst != mf.sharedMesh)
        {
            Destroy(meshInst);
            meshInst = Instantiate(mf.sharedMesh);
            numVerts = meshInst.vertexCount;
            colors = new Color[numVerts];
        }
        // Read from the original every time, so the target cell is absolute rather than added to
        // the last shift; the original needs channel-0 UVs for each vertex, or the indexing below
        // throws.
        originalMeshInst.GetUVs(0, newUVs);
        for (int i = 0, subMeshCount = meshInst.subMeshCount; i < subMeshCount; i++)
        {
            int Columns = 9;

            // A HashSet, so a vertex used by several triangles of this submesh is shifted only
            // once.
            HashSet<int> vertsInSubMesh = new HashSet<int>(meshInst.GetTriangles(i));

            // Steps are fractions of the atlas: column 4 adds 4/9 ≈ 0.444 to u, and row 2 takes
            // 0.222 from v. Subtracting the floor wraps column 10 to 0.111 and column -1 to 0.889.
            float cStep = (float)desiredColumn / Columns;
            float rStep = (float)desiredRow / Columns;
            cStep -= Mathf.Floor(cStep);
            rStep -= Mathf.Floor(rStep);
            
            foreach (int j in vertsInSubMesh)
            {
                newUVs[j] = new Vector2(
                    newUVs[j].x + cStep,
                    newUVs[j].y - rStep);
            }
        }

        Vector3[] verts = meshInst.vertices;
        
        // The gradient's range comes from world-space vertex heights, so moving or rotating the
        // piece changes its colours on the next call.
        float max = -9999;
        float min = 9999;
        
        for (int i=0; i < verts.Length; i++)
        {
            if (transform.TransformPoint(verts[i]).y < min)
                min = transform.TransformPoint(verts[i]).y;

            if (transform.TransformPoint(verts[i]).y > max)
                max = transform.TransformPoint(verts[i]).y;
        }
        if (updateColor)
        {
            for (int i = 0; i < verts.Length; i++)
            {
                // Any starting colour is overwritten on all four channels just below.
                if (meshInst.colors != null && meshInst.colors.Length > 1)
                {
                    colors[i] = meshInst.colors[i];
                }
                else
                {
                    colors[i] = desiredColor;
                }
                // Heights from min + ExtraGradAmount to max + ExtraGradAmountTop map linearly from
                // bottomColor to desiredColor; with min 0, max 2 and no offsets, a vertex at y 1
                // gets the midpoint.
                colors[i].r = DoRemap(transform.TransformPoint(verts[i]).y, min + ExtraGradAmount, max + ExtraGradAmountTop, bottomColor.r, desiredColor.r);
                colors[i].g = DoRemap(transform.TransformPoint(verts[i]).y, min + ExtraGradAmount, max + ExtraGradAmountTop, bottomColor.g, desiredColor.g);
                colors[i].b = DoRemap(transform.TransformPoint(verts[i]).y, min + ExtraGradAmount, max + ExtraGradAmountTop, bottomColor.b, desiredColor.b);
                colors[i].a = DoRemap(transform.TransformPoint(verts[i]).y, min + ExtraGradAmount, max + ExtraGradAmountTop, bottomColor.a, desiredColor.a);
            }
            meshInst.colors = colors;
        }
        // currentRow and currentColumn record the applied cell, which is what Serialize saves.
        currentColumn = desiredColumn;
        currentRow = desiredRow;
        meshInst.SetUVs(0, newUVs);
        mf.mesh = meshInst;
    }
    
    /// <summary>
    /// Linear remap without clamping: values outside from1..to1 extrapolate beyond from2..to2, and
    /// when to1 equals from1 the division gives infinity or NaN.
    /// </summary>
    public float DoRemap(float value, float from1, float to1, float from2, float to2)
    {
        return (value-from1) / (to1-from1) * (to2-from2) + from2;
    }
    
    public static JSONObject SaveAll()
    {
        // FindObjectsOfType returns active objects only, so disabled pieces are not saved.
        var objs = FindObjectsOfType<TestUVShift>();
        JSONObject jsonObj = JSONObject.Create(JSONObject.Type.ARRAY);
        for (int i = objs.Length - 1; i >= 0; --i)
        {
            if(objs[i] != null)
                jsonObj.Add(objs[i].Serialize());
        }

        return jsonObj;
    }
    
    /// <summary>
    /// Removes the current pieces and then builds the saved pieces again from the array.
    /// </summary>
    public static void LoadAll(JSONObject obj)
    {
        // Destroy takes effect at the end of the frame, so old pieces still exist while new ones
        // are instantiated; input that is not an array only clears the scene.
        var objs = FindObjectsOfType<TestUVShift>();
        for (int i = objs.Length - 1; i >= 0; --i)
        {
            if (objs[i] != null)
                Destroy(objs[i].gameObject);
        }
        
        if (obj.IsArray)
        {
            for (int i=0; i < obj.list.Count; i++)
            {
                if (!obj.list[i].IsNull)
                {
                    Deserialize(obj.list[i]);
                }
            }
        }
    }

    public static void Deserialize(JSONObject jsonObj)
    {
        // Entries whose pname is missing or not a registered prefab name are skipped silently.
        if (jsonObj.HasField("pname") && SelectorHelper.prefabDictionary.ContainsKey(jsonObj.GetString("pname", ""))) 
        {
            TestUVShift obj = Instantiate(SelectorHelper.prefabDictionary[jsonObj.GetString("pname", "")].gameObject,
                    jsonObj.GetVector("p", Vector3.zero), Quaternion.Euler(jsonObj.GetVector("r", Vector3.zero))).GetComponent<TestUVShift>();
            if (obj != null)
            {
                obj.transform.localScale = jsonObj.GetVector("s", Vector3.one);
                obj.bottomColor = Get.HexToColor(jsonObj.GetString("cb", Get.ColorToHex(obj.bottomColor)));
                // ct falls back to the just-loaded bottom colour, so an entry without ct gets a
                // single-colour gradient; the gradient offsets are not saved and keep the prefab's
                // values.
                obj.desiredColor = Get.HexToColor(jsonObj.GetString("ct", Get.ColorToHex(obj.bottomColor)));
                obj.currentRow = jsonObj.GetInt("row", 0);
                obj.currentColumn = jsonObj.GetInt("col", 0);
                obj.desiredRow = obj.currentRow;
                obj.desiredColumn = obj.currentColumn;
                // Re-applies the saved cell and gradient to the new piece's own mesh copy.
                obj.GetShwifty(true);
            }
        }
    }
    
    public JSONObject Serialize()
    {
        JSONObject jsonObj = JSONObject.Create();
        jsonObj.AddField("pname", this.prefabName);
        // Position and rotation are world-space and scale is local; Deserialize instantiates
        // without a parent, so these round-trip for unparented pieces.
        jsonObj.AddField("p", this.transform.position);
        jsonObj.AddField("r", this.transform.rotation.eulerAngles);
        jsonObj.AddField("s", this.transform.localScale);
        jsonObj.AddField("cb", Get.ColorToHex(this.bottomColor));
        jsonObj.AddField("ct", Get.ColorToHex(this.desiredColor));
        jsonObj.AddField("row", this.currentRow);
        jsonObj.AddField("col", this.currentColumn);
        return jsonObj;
    }
}
