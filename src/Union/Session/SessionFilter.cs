using System;
using UnityEngine;
using System.Collections.Generic;
using Union.Common;
using Union.Visuals;

namespace Union.Session
{
    /// <summary>
    /// item session filter
    /// </summary>
    [Serializable]
    public class SessionFilter
    {
        public static char FiltersSplitChar1 = ',';
        public static char FiltersSplitChar2 = ',';
        /// <summary>
        /// Both separators are the same comma, so this array holds it twice. The values are copied
        /// when the type initializes, so assigning either char field later leaves this array
        /// unchanged.
        /// </summary>
        public static char[] FiltersSplitChars = new char[] { FiltersSplitChar1, FiltersSplitChar2 };

        // these are registered with session additionally for item
        // don't change the ID after levels give ref
        public int ID = -1; // will be got in compiling session

        // filter info
        public string Name;            // eg: bunny hole, A, a, A_1, a_1
        /// <summary>
        /// Kept apart from the array lengths below, which always start at 10 slots whatever this
        /// count is.
        /// </summary>
        public int ItemsNumber;        // number of items in the filter

        // gather items by session compilation
        public SessionItem[] Items = new SessionItem[10]; // gathered by session compilation
        /// <summary>
        /// Read by the same index as Items.
        /// </summary>
        public int[] FilterIndicesInItems = new int[10];    // filter index to refer to item in filter

        // snap shots
        public List<SessionItem> ItemsSnapshot = new List<SessionItem>(); // will build up in constellation
        public List<SessionItemSlice> Slices = new List<SessionItemSlice>();  // to record the sliced items in the filter
        /// <summary>
        /// One item per name, since a dictionary key cannot repeat.
        /// </summary>
        public Dictionary<string, SessionItem> ItemsByNameSnapshot = new Dictionary<string, SessionItem>(); // items have name by key unique index

        /// <summary>
        /// to be string
        /// </summary>
        public override string ToString()
        {
            return "Filter:" + Name;
        }
    }
}
