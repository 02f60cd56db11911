// Stand-in for the runtime inspector, hierarchy and colour picker panels (RuntimeInspectorNamespace).
// Only their state and events: the host clicks their rows and picks their colours.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RuntimeInspectorNamespace
{
    public class RuntimeInspector : MonoBehaviour
    {
    }

    public class RuntimeHierarchy : MonoBehaviour
    {
        public UnityEvent SelectionChangedEvent = new UnityEvent();
        public Transform CurrentSelection;

        /// <summary>
        /// Selects the row, as a click on it does, and raises SelectionChangedEvent.
        /// </summary>
        public void Select(Transform selection)
        {
            CurrentSelection = selection;
            SelectionChangedEvent.Invoke();
        }
    }

    public static class RuntimeInspectorUtils
    {
        public static HashSet<Transform> IgnoredTransformsInHierarchy = new HashSet<Transform>();
    }

    public class ObjectReferencePicker : MonoBehaviour
    {
        static ObjectReferencePicker instance;

        public static ObjectReferencePicker Instance
        {
            get
            {
                if (instance == null)
                    instance = ColorPicker.MakeHidden<ObjectReferencePicker>();
                return instance;
            }
        }
    }

    public class ColorPicker : MonoBehaviour
    {
        static ColorPicker instance;
        public Toggle changeImmed;
        Action<Color32> onColorChanged;

        public static ColorPicker Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = MakeHidden<ColorPicker>();
                    var toggle = new GameObject("changeImmed", typeof(Toggle));
                    toggle.transform.SetParent(instance.transform);
                    instance.changeImmed = toggle.GetComponent<Toggle>();
                }
                return instance;
            }
        }

        internal static T MakeHidden<T>() where T : MonoBehaviour
        {
            var window = new GameObject(typeof(T).Name);
            window.SetActive(false);
            return window.AddComponent<T>();
        }

        /// <summary>
        /// initialColor is ignored in this stub, so the picker keeps no colour of its own, whereas
        /// the runtime inspector's real colour picker opens showing that colour.
        /// </summary>
        public void Show(Action<Color32> onColorChanged, Color initialColor)
        {
            this.onColorChanged = onColorChanged;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The user picks a colour on the wheel.
        /// </summary>
        public void Pick(Color32 color)
        {
            onColorChanged?.Invoke(color);
        }
    }
}
