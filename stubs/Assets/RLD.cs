// Stand-in for RLD, the runtime level designer's object selection: picking objects in the scene view.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RLD
{
    /// <summary>
    /// The one instance, made on a new GameObject on first use.
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Get
        {
            get
            {
                if (instance == null)
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }

    public class ObjectSelectionChangedEventArgs : EventArgs
    {
    }

    public class RTObjectSelection : MonoSingleton<RTObjectSelection>
    {
        public List<GameObject> SelectedObjects = new List<GameObject>();

        public event Action<ObjectSelectionChangedEventArgs> Changed;

        /// <summary>
        /// Replaces the selection and raises Changed.
        /// </summary>
        public void SetSelectedObjects(List<GameObject> selectedObjects, bool allowUndoRedo)
        {
            SelectedObjects = new List<GameObject>(selectedObjects);
            Changed?.Invoke(new ObjectSelectionChangedEventArgs());
        }
    }
}
