/*
 * Wraps one Splatmap per splat texture so that a whole texture set fits into a single stack entry,
 * with implicit conversions in both directions.
 */
using System;
using UnityEngine;

namespace TerraBrush.Undo
{
    [Serializable]
    class SplatmapArray
    {
        private Splatmap[] data;

        public static implicit operator Splatmap[](SplatmapArray arr)
        {
            return arr.data;
        }

        public static implicit operator SplatmapArray(Splatmap[] arr)
        {
            return new SplatmapArray
            {
                data = arr
            };
        }
    }
}
