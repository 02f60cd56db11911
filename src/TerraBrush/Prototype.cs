/*
 * Holds the placement rules for one terrain texture layer and decides whether a sampled point lies
 * within its height, slope and normal-direction limits. IsSatisfied is a yes-or-no test, and
 * PaintRange in TerraBrush then scales the painted amount with StrengthForPoint, which reads these
 * same fields.
 */
using System;
using UnityEngine;

namespace TerraBrush
{
    [Serializable]
    public class Prototype
    {
        public enum CardinalDirection { North, South, East, West, None };

        public bool enabled = true;
        /// <summary>
        /// Alphamap layer index, which PaintRange splits into splat texture (texture / 4) and
        /// channel (texture % 4), so layer 5 is texture 1, green channel.
        /// </summary>
        public int texture;
        public bool heightControls = false;
        public bool slopeControls = false;
        public bool normalControls = false;

        public float minSlope = 0f;
        public float maxSlope = 90f;
        public float slopeFalloff = 1f;
        /// <summary>
        /// Widens the accepted slope range on both sides: with minSlope 20 and slopeBlend 5, a
        /// slope of 16 still passes IsSatisfied.
        /// </summary>
        public float slopeBlend = 0f;
        public float minHeight = float.NegativeInfinity;
        public float maxHeight = float.PositiveInfinity;
        public float heightFalloff = 1f;
        public float heightBlend = 0f;
        public CardinalDirection normalDirection = CardinalDirection.None;
        public float normalBlendStart = 0f;
        public float normalBlendEnd = 1f;
        public float normalFalloff = 1f;

        public Prototype(int texture)
        {
            this.texture = texture;
        }

        public bool IsSatisfied(PointData point)
        {
            // Height and slope are tested here whatever heightControls and slopeControls say.
            bool slopeSatisfied = (point.slope >= minSlope - slopeBlend) && (point.slope <= maxSlope + slopeBlend);
            bool heightSatisfied = (point.height >= minHeight - heightBlend) && point.height <= maxHeight + heightBlend;
            bool normalSatisfied = false;
            switch (normalDirection)
            {
                case CardinalDirection.North:
                    // Each direction tests one normal axis against normalBlendStart: North needs z
                    // above it, South needs z below its negative, and East and West do the same
                    // with x.
                    normalSatisfied = (point.normal.z > normalBlendStart);
                    break;
                case CardinalDirection.South:
                    normalSatisfied = (point.normal.z < -normalBlendStart);
                    break;
                case CardinalDirection.East:
                    normalSatisfied = (point.normal.x > normalBlendStart);
                    break;
                case CardinalDirection.West:
                    normalSatisfied = (point.normal.x < -normalBlendStart);
                    break;
                // With no direction set, any normal is accepted.
                case CardinalDirection.None:
                    normalSatisfied = true;
                    break;
            }
            return slopeSatisfied && normalSatisfied && heightSatisfied;
        }
    }
}
