/*
 * Stores one typed value, the leaf of the snapshot tree, in three shared slots: an int for bools
 * and ints, a Vector4 for floats, vectors, colors and rects, and a string. Set methods pick the
 * type and slot and mark the value changed, which passes up through item, session and point. Get
 * methods convert between compatible types and otherwise parse stored text or return the caller's
 * default. Encode writes the name, the numeric type and a text form; Decode reverses this, parsing
 * the text according to the decoded type.
 */
using System;
using UnityEngine;

namespace Union.Common
{
	/// <summary>
	/// Snapshot value and tagged data system for storing key-value pairs that can persist for duration of process, and to disk
	/// </summary>
	public class SnapshotValue : SnapshotCoder
    {
        /// <summary>
        /// Encode writes these numbers into the text, so changing one breaks reading snapshots
        /// saved earlier.
        /// </summary>
        public enum Types
        {
            None = 0,

            Bool = 1,
            Int = 2,
            Float = 3,

            Vector2 = 12,
            Vector3 = 13,
            Vector4 = 14,
            Color = 20,
            Rect = 21,

            String = 30,
        }
        public SnapshotItem Item;
        public String Name;
        public Types Type;

        /// <summary>
        /// Holds Bool as 1 or 0 and Int as is.
        /// </summary>
        public int ValueIB;
        /// <summary>
        /// Float uses x only; vectors, colors (r,g,b,a) and rects (x,y,width,height) use all four
        /// components.
        /// </summary>
        public Vector4 ValueFVC = Vector4.zero;
        public String ValueS;

        public SnapshotValue(SnapshotItem parent, String name)
        {
            Item = parent;
            Name = name;
            Type = Types.None;
            // Requires a non-null parent item, since setting the flag marks the item changed.
            IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// This and the next two properties walk item, session and point, so each link must be set.
        /// </summary>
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

        public SnapshotSession Session
        {
            get
            {
                return Item.Session;
            }
        }

        public String HierarchyPath
        {
            get
            {
                // Falls back to the NoItemName placeholder as prefix when there is no item.
                string result = Item != null ? Item.HierarchyPath : SnapshotSession.NoItemName;
                result += string.IsNullOrEmpty(Name) ? "/$noName$" : "/" + Name;
                return result;
            }
        }

        /// <summary>
        /// Resets all slots but leaves Type unchanged.
        /// </summary>
        public void Clear()
        {
            ValueIB = 0;
            ValueFVC = Vector4.zero;
            ValueS = null;
            IsChangedSinceSnapshot = true;
        }

        public void SetNone()
        {
            Type = Types.None;
            IsChangedSinceSnapshot = true;
        }

        public void Set(bool value)
        {
            Type = Types.Bool;
            ValueIB = value ? 1 : 0;
            IsChangedSinceSnapshot = true;
        }

        public void Set(int value)
        {
            Type = Types.Int;
            ValueIB = value;
            IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// Only x is written; y, z and w keep whatever they held before.
        /// </summary>
        public void Set(float value)
        {
            Type = Types.Float;
            ValueFVC.x = value;
            IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// The implicit conversion stores z and w as 0.
        /// </summary>
        public void Set(Vector2 value)
        {
            Type = Types.Vector2;
            ValueFVC = value;
            IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// The implicit conversion stores w as 0, so a later Get(Color) returns alpha 0.
        /// </summary>
        public void Set(Vector3 value)
        {
            Type = Types.Vector3;
            ValueFVC = value;
            IsChangedSinceSnapshot = true;
        }

        public void Set(Vector4 value)
        {
            Type = Types.Vector4;
            ValueFVC = value;
            IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// Stored with type Vector4, not Rect; Get(Rect) accepts both, so (1,2,3,4) reads back as x
        /// 1, y 2, width 3, height 4.
        /// </summary>
        public void Set(Rect value)
        {
            Type = Types.Vector4;
            ValueFVC = new Vector4(value.x, value.y, value.width, value.height);
            IsChangedSinceSnapshot = true;
        }

        public void Set(String value)
        {
            Type = Types.String;
            ValueS = value;
            IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// Parses text into the slot that matches the current Type, so Type must be set first; null
        /// or empty text, a failed parse, None or an unlisted type leave the slots as they were.
        /// </summary>
        public void DecodeValue(String valueString)
        {
            if (string.IsNullOrEmpty(valueString))
                return;
            if (Type == Types.String)
            {
                ValueS = valueString;
                return;
            }
            if (Type == Types.Bool)
            {
                bool parsedValue = false;
                if (Toolkit.TryParseString<bool>(valueString, ref parsedValue))
                    ValueIB = parsedValue ? 1 : 0; 
                return;
            }
            if (Type == Types.Int)
            {
                int parsedValue = 0;
                if (Toolkit.TryParseString<int>(valueString, ref parsedValue))
                    ValueIB = parsedValue;
                return;
            }
            if (Type == Types.Float)
            {
                float parsedValue = 0;
                if (Toolkit.TryParseString<float>(valueString, ref parsedValue))
                    ValueFVC.x = parsedValue;
                return;
            }
            if (Type == Types.Vector2)
            {
                Vector2 parsedValue = Vector2.zero;
                if (Toolkit.TryParseString<Vector2>(valueString, ref parsedValue))
                    ValueFVC = parsedValue;
                return;
            }
            if (Type == Types.Vector3)
            {
                Vector3 parsedValue = Vector3.zero;
                if (Toolkit.TryParseString<Vector3>(valueString, ref parsedValue))
                    ValueFVC = parsedValue;
                return;
            }
            if (Type == Types.Vector4)
            {
                Vector4 parsedValue = Vector4.zero;
                if (Toolkit.TryParseString<Vector4>(valueString, ref parsedValue))
                    ValueFVC = parsedValue;
                return;
            }
            if (Type == Types.Color)
            {
                // The white default is only a local; the slot changes only if parsing succeeds.
                Color parsedValue = Color.white;
                if (Toolkit.TryParseString<Color>(valueString, ref parsedValue))
                    ValueFVC = parsedValue;
                return;
            }
            if (Type == Types.Rect)
            {
                Rect parsedValue = Rect.zero;
                if (Toolkit.TryParseString<Rect>(valueString, ref parsedValue))
                    ValueFVC = new Vector4(parsedValue.x, parsedValue.y, parsedValue.width, parsedValue.height);
                return;
            }
        }

        /// <summary>
        /// Bool and Int read as nonzero; text is matched exactly against bool.TrueString and
        /// bool.FalseString before the parser is tried; other types return the default.
        /// </summary>
        public bool Get(bool defaultValue)
        {
            if (Type == Types.Bool || Type == Types.Int)
                return ValueIB != 0;
            if (Type == Types.String)
            {
                if (ValueS == bool.TrueString) return true;
                if (ValueS == bool.FalseString) return false;
                bool parsedValue = defaultValue;
                if (Toolkit.TryParseString<bool>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }

        public int Get(int defaultValue)
        {
            // A Bool reads as 1 or 0.
            if (Type == Types.Bool || Type == Types.Int)
                return ValueIB;
            if (Type == Types.String)
            {
                int parsedValue = defaultValue;
                if (Toolkit.TryParseString<int>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }

        public float Get(float defaultValue)
        {
            // Vector types return their x; Color returns its alpha from w, e.g. (1, 0.5, 0, 0.25)
            // gives 0.25.
            if (Type == Types.Float || Type == Types.Vector2 || Type == Types.Vector3 || Type == Types.Vector4)
                return ValueFVC.x;
            if (Type == Types.Color)
                return ValueFVC.w;
            if (Type == Types.String)
            {
                float parsedValue = defaultValue;
                if (Toolkit.TryParseString<float>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }

        public Vector2 Get(Vector2 defaultValue)
        {
            // The conversion keeps x and y; a Color is not accepted here.
            if (Type == Types.Vector2 || Type == Types.Vector3 || Type == Types.Vector4)
                return ValueFVC;
            if (Type == Types.String)
            {
                Vector2 parsedValue = defaultValue;
                if (Toolkit.TryParseString<Vector2>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }
        public Vector3 Get(Vector3 defaultValue)
        {
            // A Color yields (r, g, b), dropping alpha.
            if (Type == Types.Vector3 || Type == Types.Vector4 || Type == Types.Color)
                return ValueFVC;
            if (Type == Types.String)
            {
                Vector3 parsedValue = defaultValue;
                if (Toolkit.TryParseString<Vector3>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }

        public Vector4 Get(Vector4 defaultValue)
        {
            // Vector2 and Vector3 types are not accepted and return the default.
            if (Type == Types.Vector4 || Type == Types.Color)
                return ValueFVC;
            if (Type == Types.String)
            {
                Vector4 parsedValue = defaultValue;
                if (Toolkit.TryParseString<Vector4>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }

        public Color Get(Color defaultValue)
        {
            // A Vector3 type yields alpha 0, since Set(Vector3) stored w as 0.
            if (Type == Types.Vector3 || Type == Types.Vector4 || Type == Types.Color)
                return ValueFVC;
            if (Type == Types.String)
            {
                Color parsedValue = defaultValue;
                if (Toolkit.TryParseString<Color>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }

        public Rect Get(Rect defaultValue)
        {
            // Maps x, y, z, w to x, y, width, height.
            if (Type == Types.Vector4 || Type == Types.Rect)
                return new Rect(ValueFVC.x, ValueFVC.y, ValueFVC.z, ValueFVC.w);
            if (Type == Types.String)
            {
                Rect parsedValue = defaultValue;
                if (Toolkit.TryParseString<Rect>(ValueS, ref parsedValue))
                    return parsedValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns a String value only when it is non-empty; an empty one falls through to the
        /// default. Other types format their typed value with ToString, which DecodeValue later
        /// parses back.
        /// </summary>
        public String Get(String defaultValue)
        {
            if (Type == Types.String)
                if (!string.IsNullOrEmpty(ValueS))
                    return ValueS;
            if (Type == Types.Bool)
                return Get(false).ToString();
            if (Type == Types.Int)
                return Get(0).ToString();
            if (Type == Types.Float)
                return Get(0f).ToString();
            if (Type == Types.Vector2)
                return Get(Vector2.zero).ToString();
            if (Type == Types.Vector3)
                return Get(Vector3.zero).ToString();
            if (Type == Types.Vector4)
                return Get(Vector4.zero).ToString();
            if (Type == Types.Color)
                return Get(Color.white).ToString();
            if (Type == Types.Rect)
                return Get(Rect.zero).ToString();
            return defaultValue;
        }

        /// <summary>
        /// Gives null for None and for empty strings, so Encode writes nothing after the type
        /// separator.
        /// </summary>
        public string EncodeValue()
        {
            return Get((String)null);
        }

        protected override void OnSettingChangedSinceSnapshot()
        {
            base.OnSettingChangedSinceSnapshot();
            Item.IsChangedSinceSnapshot = true;
        }

        /// <summary>
        /// Values have no children, so clearing needs nothing beyond the base.
        /// </summary>
        protected override void OnClearingChangedSinceSnapshot()
        {
            base.OnClearingChangedSinceSnapshot();
        }

        public override void Encode(SnapshotCoder coder)
        {
            // Writes the type as its number and the value as text; Decode needs this exact order.
            coder.EncodeOpen()
                .EncodeNext(Name)
                .EncodeNext((int)Type)
                .EncodeNext(EncodeValue())
                ;
            coder.EncodeClose();
        }

        public override void Decode(SnapshotCoder coder)
        {
            // Clear leaves Type set; it is replaced right after from the stream.
            Clear();
            coder.DecodeOpen();
            Name = coder.DecodeNext((String)null);

            // A missing or unparsable type yields None; an int outside the enum is cast as is and
            // then matches no DecodeValue branch.
            Type = (Types)coder.DecodeNext((int)Types.None);
            // For None no value token is read, matching Encode, which wrote no text for it.
            if (Type != Types.None)
            {
                String valueString = coder.DecodeNext((String)null);
                DecodeValue(valueString);
            }
            coder.DecodeClose();
        }
	}
}
