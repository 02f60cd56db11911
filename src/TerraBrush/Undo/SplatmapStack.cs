/*
 * A stack of splat-texture snapshots capped at MaxStackDepth, five, after which the oldest entries
 * are dropped.
 */
using System;
using UnityEngine;

namespace TerraBrush.Undo
{
    [Serializable]
    class SplatmapStack : FixedSizeStack<SplatmapArray>
    {
        public const int MaxStackDepth = 5;

        public SplatmapStack() : base(MaxStackDepth)
        {

        }
    }
}
