/*
 * Forms the root of the snapshot tree: a point of a given type holding sessions by name, each
 * session holding items and each item holding values. Setting the changed flag here marks the
 * globally current prefs object dirty, and clearing it cascades to every session. Encode writes
 * the type, the session count and then every session into one shared coder, and Decode reads them
 * in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Union.Common
{
    /// <summary>
    /// Snapshot point is an encoded tagged data system for storing key-value pairs that can persist for duration of process, and to disk
    /// </summary>
    public class SnapshotPoint : SnapshotCoder
    {
        /// <summary>
        /// The types of persistences this collection can exist in
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// Encode writes these through ToString, so the text holds the name, e.g. "CheckPoint",
            /// not the number.
            /// </summary>
            CheckPoint = 0,
            ExitPoint = 1,
            CustomPoint = 2,
        }
                
        /// <summary>
        /// Placeholder key for null or empty session names; items with no session also use it as
        /// their path prefix.
        /// </summary>
        public static String NoSessionName = "$NoSession$";
        public static String GlobalSessionName = "$GlobalSession$";

        public Types Type = Types.CustomPoint;
        public Dictionary<String, SnapshotSession> SessionsByName = new Dictionary<string, SnapshotSession>();

        public PersistenceUserLevelPrefs UserLevelPrefs;
        public SnapshotPoint(PersistenceUserLevelPrefs parent, Types type)
        {
            UserLevelPrefs = parent;
            Type = type;
            // Setting the flag runs OnSettingChangedSinceSnapshot, which marks
            // PersistenceGlobals.CurrentPrefs dirty, so that object must exist when a point is
            // built.
            IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// Builds "owner name/type", e.g. prefs named "p" with type CheckPoint give "p/CheckPoint".
        /// </summary>
        public String HierarchyPath
        {
            get
            {
                string result = UserLevelPrefs != null ? UserLevelPrefs.Name : "$noUserLevel$";
                result = result + "/" + Type.ToString();
                return result;
            }
        }

        public void Clear()
        {
            SessionsByName.Clear();
            IsChangedSinceSnapshot = true;
        }

        public bool HasSession(String name)
        {
            if (string.IsNullOrEmpty(name)) name = NoSessionName;
            return SessionsByName.ContainsKey(name);
        }

        /// <summary>
        /// Returns the named session, creating it and marking this point changed when absent.
        /// </summary>
        public SnapshotSession Session(String name)
        {
            if (string.IsNullOrEmpty(name)) name = NoSessionName;
            SnapshotSession preferences;
            if(!SessionsByName.TryGetValue(name, out preferences))
            {
                preferences = new SnapshotSession(this, name);
                SessionsByName[name] = preferences;
                IsChangedSinceSnapshot = true;
            }
            return preferences;
        }

        protected override void OnSettingChangedSinceSnapshot()
        {
            base.OnSettingChangedSinceSnapshot();
            PersistenceGlobals.CurrentPrefs.SetDirty();
        }
        protected override void OnClearingChangedSinceSnapshot()
        {
            base.OnClearingChangedSinceSnapshot();
            foreach (var kvp in SessionsByName)
                kvp.Value.IsChangedSinceSnapshot = false;
        }

        public override void Encode(SnapshotCoder coder)
        {
            coder.EncodeOpen()
                .EncodeNext(Type)
                .EncodeNext(SessionsByName.Count);
            foreach (KeyValuePair<string, SnapshotSession> kvp in SessionsByName)
                kvp.Value.Encode(coder);
            coder.EncodeClose();
        }

        public override void Decode(SnapshotCoder coder)
        {
            Clear();
            // The type token is read with the current Type as default, but the result is not
            // stored, so Type stays as constructed.
            coder.DecodeOpen()
                .DecodeNext(Type);
            int sessionCount = coder.DecodeNext(-1);
            for (int ci = 0; ci < sessionCount; ++ci)
            {
                SnapshotSession preferences = new SnapshotSession(this, null);
                preferences.Decode(coder);
                // Unnamed sessions are decoded to keep tokens aligned, then dropped; for duplicate
                // names the last one read is kept.
                if (string.IsNullOrEmpty(preferences.Name))
                    continue;
                SessionsByName[preferences.Name] = preferences;
            }
            coder.DecodeClose();
        }
    }
}
