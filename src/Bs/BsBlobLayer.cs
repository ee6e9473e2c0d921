/*
 * Plain data for one blob layer: map depth, a three-slot color array with a count of used slots,
 * and V-prefixed placement and sliding values.
 */
using UnityEngine;

namespace Bs
{
    public class BsBlobLayer
    {
        public float MapZ;
        public int ColorsCount;
        public Color[] Colors = new Color[3];
        public int VIndex;
        public Vector3 VPos;
        public Vector2 VSize;
        public float VSlidingSpeed;
        public Vector2 VSlidingSize;
        public float VSlidingRepeat;
        public Vector4 UV2;

        public BsBlobLayer()
        {
        }
    }
}
