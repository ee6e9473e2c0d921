/*
 * Parses a bracketed text format into a tree of ExportDataBranch nodes. LoadExportData drives one
 * shared ExportDataReader. NextChunk scans characters up to the next '[', '=' or ']' and records
 * that delimiter in ExportTextLastCommand. NextBranch turns one '[' ... ']' span into a branch and
 * recurses for nested '['. The reader's CurrentBranch follows the nesting, while RootBranch and
 * BranchesByName collect the result.
 */
using System;
using System.Collections.Generic;

namespace Union.Common
{
    public static partial class Toolkit
    {
        // Shadow Image Export Data
        public static char ExportData_BranchOpen = '[';
        public static char ExportData_BranchEqual = '=';
        public static char ExportData_BranchClose = ']';
        public static char ExportData_BranchNamePrefix = '@';
        /// <summary>
        /// Stored in ExportTextLastCommand when the input runs out, so loops treat end of text like
        /// a closing bracket.
        /// </summary>
        public static char ExportData_CharEmpty = '\0';
        /// <summary>
        /// Key under which LoadExportData stores the root branch; it begins with the '@' prefix
        /// like other globally registered names.
        /// </summary>
        public static string ExportData_Branch_Root = "@@@";
        public static string ExportData_Branch_Class = "class";
        public static string ExportData_Branch_Class_Default = "common.export.shadow.ExportImageShadow";
        public static string ExportData_Branch_Name = "name";
        public static string ExportData_Branch_Path = "layerName";
        public static string ExportData_Branch_ImageHasAlpha = "isAlpha";
        public static string ExportData_Branch_ImageBlend = "blendMode";
        public static string ExportData_Branch_ImageBlend_Normal = "no";
        public static string ExportData_Branch_ImageBlend_Multiply = "mu";
        public static string ExportData_Branch_ImageFileName = "fileName";
        public static string ExportData_Branch_ImageFullName = "fullName";
        public static string ExportData_Branch_ImageWidth = "width";
        public static string ExportData_Branch_ImageHeight = "height";
        public static string ExportData_Branch_ImagePosX = "posX";
        public static string ExportData_Branch_ImagePosY = "posY";
        public static string ExportData_Branch_ImagePosZ = "posZ";
        public static string ExportData_Branch_ImageDividerMask = "dividerMask";
        public static string ExportData_Branch_SubBranches = "images";
        public static string ExportData_Branch_ImageFileExt_PNG = ".png";
        public static string ExportData_Branch_ImageFileExt_JPG = ".jpg";

        public static Dictionary<string, ExportDataBranch> LoadExportData(string exportText)
        {
            // Null or empty input yields null rather than an empty dictionary.
            if (string.IsNullOrEmpty(exportText))
                return null;

            ExportDataReader reader = new ExportDataReader();
            reader.ExportText = exportText;

            while (true)
            {
                LoadExportData_NextChunk(reader);

                // Parsing stops at end of text, and also at a top-level ']' or '='; anything after
                // that is ignored.
                if (reader.ExportTextLastCommand != Toolkit.ExportData_BranchOpen)
                    break;

                LoadExportData_NextBranch(reader);
            }

            // RootBranch is the first branch created; it is climbed to its topmost parent before
            // being stored under the root key.
            if (reader.RootBranch != null)
            {
                while (reader.RootBranch.Parent != null)
                {
                    reader.RootBranch = reader.RootBranch.Parent;
                }

                reader.BranchesByName[ExportData_Branch_Root] = reader.RootBranch;
            }

            return reader.BranchesByName;
        }

        public static void LoadExportData_NextBranch(ExportDataReader reader)
        {
            // Precondition: the reader must have just consumed a '['; otherwise nothing is built.
            if (reader.ExportTextLastCommand != Toolkit.ExportData_BranchOpen)
                return;

            ExportDataBranch newBranch = new ExportDataBranch();
            if (reader.CurrentBranch != null)
            {
                reader.CurrentBranch.Children.Add(newBranch);
                newBranch.Parent = reader.CurrentBranch;
            }
            reader.CurrentBranch = newBranch;

            if (reader.RootBranch == null)
                reader.RootBranch = newBranch;

            // Get name for a branch
            LoadExportData_NextChunk(reader, out reader.CurrentBranch.Name);
            // The name is the text between '[' and the next delimiter, trimmed. For " @hero = 'a
            // b' ]" the raw chunk " @hero " becomes "@hero".
            if (reader.CurrentBranch.Name != null)
            {
                reader.CurrentBranch.Name = reader.CurrentBranch.Name.Trim();
            }
            if (!string.IsNullOrEmpty(reader.CurrentBranch.Name))
            {
                if (reader.CurrentBranch.Parent != null)
                {
                    // Duplicate names under one parent overwrite earlier entries, so the last
                    // sibling with a name wins.
                    reader.CurrentBranch.Parent.ChildrenByName[reader.CurrentBranch.Name] = reader.CurrentBranch;
                }

                // Only names starting with '@' go into the document-wide lookup; a later duplicate
                // replaces the earlier one.
                if (reader.CurrentBranch.Name[0] == Toolkit.ExportData_BranchNamePrefix)
                {
                    reader.BranchesByName[reader.CurrentBranch.Name] = reader.CurrentBranch;
                }
            }

            // Get optional value for a branch
            while (reader.ExportTextLastCommand == Toolkit.ExportData_BranchEqual)
            {
                LoadExportData_NextChunk(reader, out reader.CurrentBranch.Text);
            }

            // Load child branches recursively until the branch is closed
            while (true)
            {
                if (reader.ExportTextLastCommand == Toolkit.ExportData_BranchOpen)
                {
                    // Recursive call if multi branch
                    LoadExportData_NextBranch(reader);

                    // The nested call has consumed its own ']', so this skips ahead to the next
                    // delimiter, discarding loose text between children.
                    LoadExportData_NextChunk(reader);

                    continue;
                }

                // End of input also closes the branch, so unclosed brackets end without error.
                if (reader.ExportTextLastCommand == Toolkit.ExportData_BranchClose || reader.ExportTextLastCommand == Toolkit.ExportData_CharEmpty)
                    break;

                LoadExportData_NextChunk(reader);
            }

            // Restoring the parent is needed so later siblings attach to the right branch and
            // top-level branches get no parent.
            reader.CurrentBranch = reader.CurrentBranch.Parent;
        }

        public static void LoadExportData_NextChunk(ExportDataReader reader)
        {
            string textDummy;
            LoadExportData_NextChunk(reader, out textDummy);
        }

        public static void LoadExportData_NextChunk(ExportDataReader reader, out string text)
        {
            char quoteStarter = Toolkit.ExportData_CharEmpty;
            char beforeChar = Toolkit.ExportData_CharEmpty;
            char commandChar = Toolkit.ExportData_CharEmpty;
            text = string.Empty;

            while (true)
            {
                // At end of input the text collected so far is still returned through the out
                // parameter.
                if (reader.ExportTextIndex >= reader.ExportText.Length)
                {
                    reader.ExportTextLastCommand = Toolkit.ExportData_CharEmpty;
                    return;
                }

                // The index moves past every character read, including the delimiter, so the next
                // call starts just after it.
                char c = reader.ExportText[reader.ExportTextIndex++];

                // After ';' every character up to a line break is skipped; the ';' itself is still
                // added to the text.
                if (commandChar != Toolkit.ExportData_CharEmpty)
                {
                    if (c == '\n' || c == '\r')
                    {
                        commandChar = Toolkit.ExportData_CharEmpty;
                    }
                    else
                    {
                        continue;
                    }
                }

                // Quote characters are never copied into the text; between them, delimiters,
                // whitespace and ';' are kept literally.
                if (c == '\'' || c == '"')
                {
                    if (quoteStarter == c)
                        quoteStarter = Toolkit.ExportData_CharEmpty;
                    else
                        quoteStarter = c;

                    continue;
                }

                if (quoteStarter != Toolkit.ExportData_CharEmpty)
                {
                    text += c;
                    continue;
                }

                if (c == ';')
                {
                    commandChar = c;
                }

                // Runs of spaces, tabs and line breaks collapse to one space: beforeChar stays set
                // until a non-whitespace character arrives.
                if (c == ' ' || c == '\n' || c == '\r' || c == '\t')
                {
                    c = ' ';

                    if (beforeChar != Toolkit.ExportData_CharEmpty)
                        continue;
                    beforeChar = c;
                }
                else
                    beforeChar = Toolkit.ExportData_CharEmpty;

                if (c == Toolkit.ExportData_BranchOpen || c == Toolkit.ExportData_BranchClose || c == Toolkit.ExportData_BranchEqual)
                {
                    reader.ExportTextLastCommand = c;
                    return;
                }

                text += c;
            }
        }
    }
}
