/*
 * Wraps one splat texture's Color32 pixels in a serializable object. The implicit conversions let
 * UndoManager pass raw pixel arrays and Splatmap interchangeably.
 */
using System;
using UnityEngine;

namespace TerraBrush.Undo
{
    [Serializable]
    class Splatmap
    {
        public Color32[] data;

        public Color32 this[int i]
        {
            get
            {
                return data[i];
            }
            set
            {
                data[i] = value;
            }
        }

        /// <summary>
        /// Stores the given array reference itself rather than a copy.
        /// </summary>
        public static implicit operator Splatmap(Color32[] colors)
        {
            return new Splatmap
            {
                data = colors
            };
        }

        public static implicit operator Color32[](Splatmap splat)
        {
            return splat.data;
        }
    }
}
