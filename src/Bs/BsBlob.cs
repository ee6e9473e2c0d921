/*
 * Holds one blob's map position and its ordered list of drawable layers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bs
{
    public class BsBlob
    {
        public float MapX;
        public float MapY;

        public List<BsBlobLayer> Layers = new List<BsBlobLayer>();

        public BsBlob()
        {
        }
    }
}
