using Sirenix.OdinInspector;
using System.Collections.Generic;
#if UNITY_EDITOR
using Sirenix.Serialization;
using UnityEditor;
using UnityEditor.Animations;
#endif
using UnityEngine;

public class Exportable : MonoBehaviour
{
    bool inList = false;
    private void OnEnable()
    {
        if (!inList) {
            inList = true;
            all.Add (this);
        }
    }
    private void OnDisable()
    {
        if (inList) {
            inList = false;
            all.Remove (this);
        }
    }

    public static List<Exportable> all = new List<Exportable>();
}
