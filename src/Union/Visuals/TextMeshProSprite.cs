using UnityEngine;
using Union.Common;

namespace Union.Visuals
{
    /// <summary>
    /// The text sprite: it keeps its text as it was set (UnformatedText) and shows it formatted, with its tags and
    /// language terms resolved (Toolkit.FormatWithTags), so a refresh follows a language change.
    /// There is no font renderer: the size of the text is estimated per character from the font size.
    /// </summary>
    public class TextMeshProSprite : AnySprite
    {
        // Height of a line in local units, a character is half of it wide.
        public float FontSize = 1f;
        /// <summary>
        /// With FontSize 2, a line is 2 units high and each character 1 unit wide.
        /// </summary>
        private const float CharacterWidthPerFontSize = 0.5f;

        // The text as it was set, with its tags.
        public string UnformatedText = string.Empty;

        private string mText = string.Empty;
        private Vector2 mTextSize = Vector2.zero;

        /// <summary>
        /// The text as it is shown. Setting it keeps the new text as the unformated text and refreshes.
        /// </summary>
        public string Text
        {
            get
            {
                return mText;
            }
            set
            {
                // The raw value is stored and Text returns the formatted one, so reading Text
                // after setting it can give a different string.
                UnformatedText = value;
                RefreshText();
            }
        }

        /// <summary>
        /// Size of the shown text in local units: the longest line and the lines.
        /// </summary>
        public Vector2 TextSize
        {
            get
            {
                return mTextSize;
            }
        }

        /// <summary>
        /// Formats the unformated text again and measures it.
        /// </summary>
        public void RefreshText()
        {
            // A null result from formatting counts as empty text, so measuring never meets null.
            mText = Toolkit.FormatWithTags(UnformatedText) ?? string.Empty;

            // Count characters per line, rich text tags (<b>, <size=+2>, ...) take no place.
            int lines = 0;
            int longestLine = 0;
            int line = 0;
            for (int i = 0; i < mText.Length; i++)
            {
                char c = mText[i];
                if (c == '<')
                {
                    // A tag is skipped only when it is closed; a '<' with no '>' after it counts
                    // as a character.
                    int tagEnd = mText.IndexOf('>', i);
                    if (tagEnd > i)
                    {
                        i = tagEnd;
                        continue;
                    }
                }

                // Only '\n' ends a line; '\r' counts as a character.
                if (c == '\n')
                {
                    lines++;
                    line = 0;
                    continue;
                }

                line++;
                if (line > longestLine)
                {
                    longestLine = line;
                }
            }

            // The last line counts even without a final '\n', and empty text has no line. Example:
            // "ab\ncde" gives 2 lines, longest 3; "ab\n" gives 2 lines.
            if (mText.Length > 0)
            {
                lines++;
            }

            // "ab\ncde" with FontSize 2 measures (3 * 2 * 0.5, 2 * 2) = (3, 4).
            mTextSize = new Vector2(longestLine * FontSize * CharacterWidthPerFontSize, lines * FontSize);
        }

        /// <summary>
        /// Tells if the character can be shown, any character but the control ones.
        /// </summary>
        public bool IsValidChar(char c)
        {
            return !char.IsControl(c);
        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            // Measured while loading, so TextSize and Text are valid before anyone sets the text.
            RefreshText();
        }
    }
}
