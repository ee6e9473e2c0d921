/*
 * Represents session items that each cover one screen-sized area. The size comes from the
 * transform's scale, converted to view size by the session's main camera when one exists, and is
 * centred on the transform position. Filter gathering adds the base filters, the session's
 * auto-place filter, the place's own filter and its counting variant, so every place must set
 * FilterPlace.
 */
using Union.Visuals;
using System.Collections.Generic;
using Union.Common;
using UnityEngine;
using UnityEngine.Rendering;

namespace Union.Session
{
    [AddComponentMenu("Union/Session/Place")]
    public class SessionPlace : SessionItem
    {
        public string FilterNext;
        public string FilterPlace;
        public string FilterBackground;

        public string FilterPlaceForCounting
        {
            // Appends the session's counting suffix to FilterPlace, giving each place a second
            // filter name.
            get { return FilterPlace + Session.FilterExtCountingOnPlace; }
        }

        public SessionPlace Next => Session.GetNextPlace(this);

        public OrthoCamera MainCamera => Session.MainCamera;

        public Vector2 Center
        {
            get
            {
                var cam = MainCamera;
                if (cam == null)
                {
                    return transform.position;
                }

                return transform.position;
            }
        }

        public float Height
        {
            get
            {
                var cam = MainCamera;
                if (cam == null)
                {
                    return transform.localScale.y;
                }

                // Without a camera the raw world scale is used instead.
                return cam.WorldToViewSize((Vector2) transform.localScale).y;
            }
        }

        public float Width
        {
            get
            {
                var cam = MainCamera;
                if (cam == null)
                {
                    return transform.localScale.x;
                }

                // Width is the converted height times the camera aspect ratio, e.g. height 2 at
                // aspect 1.5 gives width 3.
                return cam.WorldToViewSize((Vector2) transform.localScale).y * cam.AspectRatio;
            }
        }

        public override Rect Rect
        {
            get
            {
                var ctr = Center;
                float w = Width, h = Height;

                // The rect is centred on Center: center (0,0), width 4 and height 2 give x -2 and
                // y -1.
                return new Rect(ctr.x - w / 2f, ctr.y - h / 2f, w, h);
            }
        }

        public float Angle => transform.localRotation.eulerAngles.z;

        public override List<SessionFilter> OnItemIsGatheringDefinedFilters(List<SessionFilter> filters)
        {
            filters = base.OnItemIsGatheringDefinedFilters(filters);
            filters = Session.SeekFilters(Session.FilterAutoPlace, filters);
            // An empty FilterPlace throws, since both the place filter and the counting filter are
            // derived from it.
            if (string.IsNullOrEmpty(FilterPlace))
            {
                throw new UnityException("Place must have an unique filter:" + this);
            }

            filters = Session.SeekFilters(FilterPlace, filters);
            filters = Session.SeekFilters(FilterPlaceForCounting, filters);

            return filters;
        }
    }
}
