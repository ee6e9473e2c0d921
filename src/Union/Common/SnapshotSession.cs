/*
 * Holds the named items of one session in the snapshot tree, between a point and its items. Items
 * are created on first request, and null or empty names share the NoItemName key. A change on any
 * item passes up through this session to its point, while clearing this session's flag clears
 * every item. Encode writes the name, the item count and each item inside one scope, and Decode
 * expects that exact order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Union.Common
{
	/// <summary>
	/// Snapshot session is an encoded tagged data system for storing key-value pairs that can persist for duration of process, and to disk
	/// </summary>
	public class SnapshotSession : SnapshotCoder
    {
        public static String NoItemName = "$noItem$";

        public Dictionary<String, SnapshotItem> ItemsByName = new Dictionary<string, SnapshotItem>();

        public SnapshotPoint Point;
        public string Name;
        public SnapshotSession(SnapshotPoint parent, String name)
        {
            Point = parent;
            Name = name;
            // Needs a non-null Point, since setting the flag marks the point changed.
            IsChangedSinceSnapshot = true;
        }

        public PersistenceUserLevelPrefs Snapshot
        {
            get
            {
                return Point.UserLevelPrefs;
            }
        }

        /// <summary>
        /// E.g. point path "p/CheckPoint" and name "s" give "p/CheckPoint/s"; a missing point gives
        /// the prefix "$noPoint$".
        /// </summary>
        public String HierarchyPath
        {
            get 
            {
                string result = Point != null ? Point.HierarchyPath : "$noPoint$";
                result += string.IsNullOrEmpty(Name) ? "/$noName$" : "/" + Name;
                return result;
            }
        }

        public void Clear()
        {
            ItemsByName.Clear();
            IsChangedSinceSnapshot = true;
        }

        public bool HasItem(String name)
        {
            if (string.IsNullOrEmpty(name)) name = NoItemName;
            return ItemsByName.ContainsKey(name);
        }

        /// <summary>
        /// Creates a missing item on demand and marks this session changed.
        /// </summary>
        public SnapshotItem Item(String name)
        {
            if (string.IsNullOrEmpty(name)) name = NoItemName;
            SnapshotItem value;
            if (!ItemsByName.TryGetValue(name, out value))
            {
                value = new SnapshotItem(this, name);
                ItemsByName[name] = value;
                IsChangedSinceSnapshot = true;
            }
            return value;
        }

        protected override void OnSettingChangedSinceSnapshot()
        {
            base.OnSettingChangedSinceSnapshot();
            Point.IsChangedSinceSnapshot = true;
        }
        protected override void OnClearingChangedSinceSnapshot()
        {
            base.OnClearingChangedSinceSnapshot();
            foreach (var kvp in ItemsByName)
                kvp.Value.IsChangedSinceSnapshot = false;
        }

        public override void Encode(SnapshotCoder coder)
        {
            coder.EncodeOpen()
                .EncodeNext(Name)
                .EncodeNext(ItemsByName.Count)
                ;
            foreach (KeyValuePair<string, SnapshotItem> kvp in ItemsByName)
                kvp.Value.Encode(coder);
            coder.EncodeClose();
        }

        public override void Decode(SnapshotCoder coder)
        {
            Clear();
            coder.DecodeOpen();
            Name = coder.DecodeNext((String)null);
            // Defaults to -1 when the count is absent or unparsable, so no items are read.
            int itemCount = coder.DecodeNext(-1);
            for (int hi = 0; hi < itemCount; ++hi)
            {
                SnapshotItem preferences = new SnapshotItem(this, null);
                preferences.Decode(coder);
                // Unnamed items are consumed from the stream but not kept; a later duplicate name
                // overwrites the earlier item.
                if (string.IsNullOrEmpty(preferences.Name))
                    continue;
                ItemsByName[preferences.Name] = preferences;
            }
            coder.DecodeClose();
        }
	}
}
