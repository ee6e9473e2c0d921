/*
 * Holds the named values of one item in the snapshot tree, which runs point, session, item, value.
 * Values are created on first request and keyed by name. A change on any value marks this item
 * changed, which passes up to its session, while clearing this item's flag clears it on every
 * value. Encode writes one scope with the name, the value count and each value's scope, and Decode
 * reads that same order back, so the two must change together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Union.Common
{
	/// <summary>
	/// Snapshot item is an encoded tagged data system for storing key-value pairs that can persist for duration of process, and to disk
	/// </summary>
	public class SnapshotItem : SnapshotCoder
    {
        /// <summary>
        /// Key used in place of a null or empty value name, so both spellings map to one entry.
        /// </summary>
        public static String NoValueName = "$noValue$";
        public Dictionary<String, SnapshotValue> ValuesByName = new Dictionary<string, SnapshotValue>();

        public SnapshotSession Session;
        public String Name;
        public SnapshotItem(SnapshotSession parent, String name)
        {
            Session = parent;
            Name = name;
            // Setting the flag runs OnSettingChangedSinceSnapshot, which writes to Session, so the
            // parent session must be non-null here.
            IsChangedSinceSnapshot = true;
        }

        public PersistenceUserLevelPrefs Snapshot
        {
            get
            {
                return Point.UserLevelPrefs;
            }
        }

        public SnapshotPoint Point
        {
            get
            {
                return Session.Point;
            }
        }

        /// <summary>
        /// Appends this item's name to the session path, e.g. session path "p/CheckPoint/s" and
        /// name "i" give "p/CheckPoint/s/i"; an empty name adds "/$noName$".
        /// </summary>
        public String HierarchyPath
        {
            get
            {
                string result = Session != null ? Session.HierarchyPath : SnapshotPoint.NoSessionName;
                result += string.IsNullOrEmpty(Name) ? "/$noName$" : "/" + Name;
                return result;
            }
        }

        public void Clear()
        {
            ValuesByName.Clear();
            IsChangedSinceSnapshot = true;
        }

        public bool HasValue(String name)
        {
            if (string.IsNullOrEmpty(name)) name = NoValueName;
            return ValuesByName.ContainsKey(name);
        }

        /// <summary>
        /// Returns the value under this name, creating an untyped one and marking the item changed
        /// when it is missing.
        /// </summary>
        public SnapshotValue Value(String name)
        {
            if (string.IsNullOrEmpty(name)) name = NoValueName;
            SnapshotValue value;
            if (!ValuesByName.TryGetValue(name, out value))
            {
                value = new SnapshotValue(this, name);
                IsChangedSinceSnapshot = true;
                ValuesByName[name] = value;
            }
            return value;
        }

        protected override void OnSettingChangedSinceSnapshot()
        {
            base.OnSettingChangedSinceSnapshot();
            Session.IsChangedSinceSnapshot = true;
        }
        protected override void OnClearingChangedSinceSnapshot()
        {
            base.OnClearingChangedSinceSnapshot();
            foreach (var kvp in ValuesByName)
                kvp.Value.IsChangedSinceSnapshot = false;
        }

        public override void Encode(SnapshotCoder coder)
        {
            coder.EncodeOpen()
                .EncodeNext(Name)
                .EncodeNext(ValuesByName.Count)
                ;
            foreach (KeyValuePair<string, SnapshotValue> kvp in ValuesByName)
                kvp.Value.Encode(coder);
            coder.EncodeClose();
        }

        public override void Decode(SnapshotCoder coder)
        {
            // Clear marks this item changed; the flag is reset only after SetEncoded finishes and
            // the clear cascades back down.
            Clear();
            coder.DecodeOpen();
            Name = coder.DecodeNext((String)null);
            // A missing or unparsable count falls back to -1, so no values are read.
            int valueCount = coder.DecodeNext(-1);
            for (int hi = 0; hi < valueCount; ++hi)
            {
                SnapshotValue preferences = new SnapshotValue(this, null);
                preferences.Decode(coder);
                // Unnamed values are still decoded, which keeps the token stream aligned, but are
                // dropped; a repeated name replaces the earlier entry.
                if (string.IsNullOrEmpty(preferences.Name))
                    continue;
                ValuesByName[preferences.Name] = preferences;
            }
            coder.DecodeClose();
        }
	}
}
