/*
 * Base for content components attached to a session item: the loading hook binds the content to
 * its item and clears IsPrefabOrSource, so Item and Session stay null until that hook runs.
 */
using Union.Common;
using UnityEngine;

namespace Union.Session
{
    public abstract class SessionItemContent : LoadableComponent
    {
        public bool IsPrefabOrSource = true;
        private SessionItem mItem;

        protected SessionItemContent()
        {
        }

        public SessionItem Item => mItem;

        public Session Session => mItem == null ? null : mItem.Session;

        public virtual void OnSessionItemContentIsLoadingAsSourceOrPrefab(SessionItem item)
        {
        }

        public virtual void OnSessionItemContentIsLoading(SessionItem item)
        {
            mItem = item;
            IsPrefabOrSource = false;
        }

        public virtual void OnSessionItemContentIsLoaded(SessionItem item)
        {
        }
    }
}
