using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Union.Common
{
    /// <summary>
    /// Virtual snap shot coder object. Can encode and decode using tagged text but does not define the interface used by it
    /// </summary>
    public abstract class SnapshotCoder
    {
        bool mIsChangedSinceSaved;
        /// <summary>
        /// The hooks fire only when the flag actually flips, so setting an already-dirty object
        /// again does not re-walk its parents or children.
        /// </summary>
        public bool IsChangedSinceSnapshot
        {
            get { return mIsChangedSinceSaved; }
            set
            {
                if (mIsChangedSinceSaved == value) return;
                mIsChangedSinceSaved = value;
                if (value) OnSettingChangedSinceSnapshot();
                else OnClearingChangedSinceSnapshot();
            }
        }

        /// <summary>
        /// Write this object's content into the given coder
        /// </summary>
        public abstract void Encode(SnapshotCoder coder);

        /// <summary>
        /// Read this object's content from the given coder
        /// </summary>
        public abstract void Decode(SnapshotCoder coder);

        protected virtual void OnSettingChangedSinceSnapshot()
        {
        }

        protected virtual void OnClearingChangedSinceSnapshot()
        {
        }

        #region Encoding
        /// <summary>
        /// One buffer per coder. Nested objects write into the coder they are given, so a whole
        /// tree lands in the root's buffer.
        /// </summary>
        StringBuilder encoder = new StringBuilder();
        int encodingScopeDepth = 0;

        /// <summary>
        /// Encode using the abstract Encode method, returning the encoded string
        /// </summary>
        public string GetEncoded()
        {
            // Reset first so repeated calls neither append to the previous output nor start
            // indented.
            encoder.Length = 0;
            encodingScopeDepth = 0;
            Encode(this);
            return encoder.ToString();
        }

        /// <summary>
        /// Helper method to append a new line as part of encoding
        /// </summary>
        public void EncodeNL()
        {
            // Collapses consecutive newlines, so a close followed by an open leaves one line
            // break, not a blank line.
            if (encoder.Length > 0 && encoder[encoder.Length - 1] == '\n') return;
            encoder.Append('\n');
        }

        /// <summary>
        /// Helper method to append indentation tabs after a new line as part of encoding
        /// </summary>
        public void EncodeTab()
        {
            // Tabs are added only at the start of a line; mid-line calls append nothing.
            if (encoder.Length <= 0) return;
            if (encoder[encoder.Length - 1] != '\n') return;
            for (int i = 0; i < encodingScopeDepth; ++i)
                encoder.Append('\t');
        }

        /// <summary>
        /// Helper method to append a separator as part of encoding
        /// </summary>
        public void EncodeSeparation()
        {
            if (encoder.Length <= 0)
                return;
            // No separator directly after a begin mark or another separator. An empty value writes
            // no text, so the next value does not add a second separator either.
            if (encoder[encoder.Length - 1] == Toolkit.SplitCharBegin || encoder[encoder.Length - 1] == Toolkit.SplitCharSeparator)
                return;
            EncodeTab();
            encoder.Append(Toolkit.SplitCharSeparator);
        }

        /// <summary>
        /// Helper method to append a new line and then open a new scope as part of encoding
        /// </summary>
        public SnapshotCoder EncodeOpen()
        {
            EncodeNL();
            EncodeTab();
            encoder.Append(Toolkit.SplitCharBegin);
            // Depth rises after the begin mark is written, so the mark itself sits at the outer
            // indentation.
            ++encodingScopeDepth;
            return this;
        }

        /// <summary>
        /// Helper method to close a new scope as part of encoding
        /// </summary>
        public SnapshotCoder EncodeClose()
        {
            // Extra closes clamp the depth at zero and log the buffer rather than throw.
            if ((--encodingScopeDepth) < 0)
            {
                encodingScopeDepth = 0;
                Debug.LogWarning("Encoding error, too many scope are closed:" + encoder.ToString());
            }
            EncodeTab();
            encoder.Append(Toolkit.SplitCharEnd);
            // Ends the line so the next open, or a parent's close, starts indented on a fresh
            // line.
            EncodeNL();
            return this;
        }

        /// <summary>
        /// Helper method to name a value as part of encoding
        /// </summary>
        public SnapshotCoder EncodeNext(string value)
        {
            EncodeTab();
            EncodeSeparation();
            if (!string.IsNullOrEmpty(value))
                encoder.Append(value);
            return this;
        }

        /// <summary>
        /// Helper method to name a value as part of encoding
        /// </summary>
        public SnapshotCoder EncodeNext(bool value)
        {
            EncodeSeparation();
            encoder.Append(value);
            return this;
        }

        /// <summary>
        /// Helper method to name a value as part of encoding
        /// </summary>
        public SnapshotCoder EncodeNext(int value)
        {
            EncodeSeparation();
            encoder.Append(value);
            return this;
        }

        /// <summary>
        /// Helper method to name a generic value as part of encoding
        /// </summary>
        public SnapshotCoder EncodeNext<T>(T value)
        {
            EncodeSeparation();
            // Written with ToString, so an enum appears by name; a null reference value throws.
            encoder.Append(value.ToString());
            return this;
        }
        #endregion Encoding

        #region Decoding
        IEnumerator<string> decoder;
        string decodedToken;
        char decodedTokenChar;

        /// <summary>
        /// Set up this preferences container to read encoded string values
        /// </summary>
        public void SetEncoded(string encodedText)
        {
            // Each split character becomes its own one-character token; text between split
            // characters is trimmed and whitespace-only runs are dropped. Example: begin mark,
            // 'a', separator, ' 2 ', end mark, newline gives [begin, a, separator, 2, end].
            List<string> tokens = new List<string>();
            for (int c = 0; c < encodedText.Length; )
            {
                int cnext = encodedText.IndexOfAny(Toolkit.SplitChars, c);
                if (cnext < 0) cnext = encodedText.Length;
                if (cnext > c)
                {
                    string tvalue = encodedText.Substring(c, cnext - c).Trim();
                    if (!string.IsNullOrEmpty(tvalue))
                        tokens.Add(tvalue);
                    // When a split character sits at c, cnext equals c and the loop goes straight
                    // to adding it.
                    c = cnext;
                }
                // done?
                if (cnext >= encodedText.Length)
                    break;

                // add split
                string tsplit = encodedText.Substring(c, 1);
                tokens.Add(tsplit);
                ++c;
            }
            decoder = tokens.GetEnumerator();
            decodedToken = null;
            decodedTokenChar = '\0';

            // Decode marks the tree dirty while rebuilding it; clearing afterwards resets the
            // whole freshly loaded tree to unchanged.
            Decode(this);
            IsChangedSinceSnapshot = false;
        }

        /// <summary>
        /// Helper method to move to the next value token in decoding of a value token
        /// </summary>
        string DecodeNextToken()
        {
            // The cached token is returned until DecodedClearToken consumes it, so checks can look
            // ahead without advancing.
            if (decodedToken != null)
                return decodedToken;
            if (decoder == null)
                return null;

            // Once exhausted, the enumerator is dropped and every later read returns null, which
            // callers turn into their default values.
            if (!decoder.MoveNext())
            {
                decoder = null;
                return null;
            }
            decodedToken = decoder.Current.Trim();
            decodedTokenChar = decodedToken.Length > 0 ? decodedToken[0] : '\0';
            return decodedToken;
        }

        /// <summary>
        /// Helper method to move past the current value token
        /// </summary>
        void DecodedClearToken(bool isDecodingSeparator = false)
        {
            decodedToken = null;
            decodedTokenChar = '\0';
            // A value may be followed by a separator; consuming it too lands the next read on the
            // following value.
            if (isDecodingSeparator)
                DecodeSeperator();
        }

        /// <summary>
        /// Helper method to stop decoding any further tokens
        /// </summary>
        public SnapshotCoder DecodeFinish()
        {
            decoder = null;
            DecodedClearToken();
            return this;
        }

        /// <summary>
        /// Helper method to expect a new scope in decoding
        /// </summary>
        public SnapshotCoder DecodeOpen()
        {
            DecodeNextToken();
            if (decodedToken == null) return this;
            // A missing begin mark stops all further decoding, so every later read returns its
            // default.
            if (decodedTokenChar != Toolkit.SplitCharBegin)
                return DecodeFinish();
            DecodedClearToken();
            return this;
        }

        /// <summary>
        /// Helper method to expect the end of the current scope in decoding
        /// </summary>
        public SnapshotCoder DecodeClose()
        {
            DecodeNextToken();
            if (decodedToken == null) return this;
            if (decodedTokenChar != Toolkit.SplitCharEnd)
                return DecodeFinish();
            DecodedClearToken();
            return this;
        }

        /// <summary>
        /// Helper method to expect a name-value split to be completed in decoding
        /// </summary>
        public SnapshotCoder DecodeSeperator()
        {
            DecodeNextToken();
            if (decodedToken == null) return this;
            if (decodedTokenChar == Toolkit.SplitCharSeparator)
            {
                decodedToken = null;
                decodedTokenChar = '\0';
            }
            return this;
        }

        /// <summary>
        /// Helper method to check whether the current token is a split character
        /// </summary>
        public bool IsDecodedTokenASplit()
        {
            if (decodedToken == null)
                return false;
            if (decodedTokenChar == Toolkit.SplitCharBegin || decodedTokenChar == Toolkit.SplitCharEnd || decodedTokenChar == Toolkit.SplitCharSeparator)
                return true;
            return false;
        }

        /// <summary>
        /// Helper method to decode the next generic primitive value variable
        /// </summary>
        public string DecodeNext(string defaultValue)
        {
            DecodeNextToken();
            // A split token means the field is absent: return the default and leave the mark for
            // DecodeClose.
            if (decodedToken == null || IsDecodedTokenASplit())
                return defaultValue;
            string result = decodedToken;
            DecodedClearToken(true);
            return result;
        }

        /// <summary>
        /// Helper method to decode the next generic primitive value variable
        /// </summary>
        public bool DecodeNext(bool defaultValue)
        {
            DecodeNextToken();
            if (decodedToken == null || IsDecodedTokenASplit())
                return defaultValue;
            bool result = defaultValue;
            // On a parse failure the token is not consumed, so the next read sees the same token.
            if (Toolkit.TryParseString<bool>(decodedToken, ref result))
                DecodedClearToken(true);
            return result;
        }

        /// <summary>
        /// Helper method to decode the next generic primitive value variable
        /// </summary>
        public int DecodeNext(int defaultValue)
        {
            DecodeNextToken();
            if (decodedToken == null || IsDecodedTokenASplit())
                return defaultValue;
            int result = defaultValue;
            if (Toolkit.TryParseString<int>(decodedToken, ref result))
                DecodedClearToken(true);
            return result;
        }

        /// <summary>
        /// Helper method to decode the next generic value variable
        /// </summary>
        public T DecodeNext<T>(T defaultValue)
        {
            DecodeNextToken();
            if (decodedToken == null || IsDecodedTokenASplit())
                return defaultValue;
            T result = defaultValue;
            if (Toolkit.TryParseString<T>(decodedToken, ref result))
                DecodedClearToken(true);
            return result;
        }
        #endregion Decoding
    }
}
