/*
 * Base for frame items that lazily fetches their BsFrameTransform through LoadComponent, caching
 * it and retrying on later reads while the lookup gives null.
 */
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Bs
{
    public abstract class BsFrameItem : LoadableComponent
    {
        BsFrameTransform mTransform;
        public BsFrameTransform Transform
        {
            get
            {
                if (mTransform == null)
                {
                    mTransform = this.LoadComponent<BsFrameTransform>();
                }
                return mTransform;
            }
        }
    }
}
