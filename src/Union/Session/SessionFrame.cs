using UnityEngine;
using System.Collections.Generic;
using Union.Common;
using Union.Visuals;

namespace Union.Session
{
    /// <summary>
    /// This class is added for handling the session auto frame filter items as session frame <br/>
    /// The filter of session auto frame will be gathered in addition to the item's own filters
    /// </summary>
    [AddComponentMenu("Union/Session/Frame")]
    public class SessionFrame : SessionItem
    {
        public SessionFrame()
        {
        }

        /// <summary>
        /// the ref of the main ortho camera
        /// </summary>
        public OrthoCamera MainCamera
        {
            get
            {
                // Read through the session on every access rather than cached, so it always
                // returns the camera the session currently holds. The auto frame filter is
                // gathered after the item's own filters.
                return this.Session.MainCamera;
            }
        }

        /// <summary>
        /// delegate when gathering defined filters
        /// </summary>
        /// <param name="filters">the filter list to add, input as alloc new one when it's null</param>
        /// <returns>the filter list added with items</returns>
        public override List<SessionFilter> OnItemIsGatheringDefinedFilters(List<SessionFilter> filters)
        {
            // step 1: session item
            filters = base.OnItemIsGatheringDefinedFilters(filters);

            // step 2: auto frame patch
            filters = this.Session.SeekFilters(Session.FilterAutoFrame, filters);

            // done
            return filters;
        }
    }
}
