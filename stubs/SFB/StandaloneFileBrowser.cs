// Stand-in for Unity Standalone File Browser (SFB.StandaloneFileBrowser, SFB.ExtensionFilter): there is no dialog;
// the file the user names through the host (its "pick <path>" command sets PickedPath) is what the next
// OpenFilePanel returns, if its extension is one of those asked for; it is used up by that call.

namespace SFB
{
    using System;
    using System.IO;

    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary> The file the user names through the host; the next OpenFilePanel takes it. </summary>
        public static string PickedPath;

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            // Ignores title, directory and multiselect, so at most one path comes back, where the
            // real panel can return several.
            string path = PickedPath;
            PickedPath = null;

            if (string.IsNullOrEmpty(path))
            {
                return new string[0];
            }

            if (extensions == null || extensions.Length <= 0)
            {
                return new[] { path };
            }

            string extension = Path.GetExtension(path).TrimStart('.');

            foreach (ExtensionFilter filter in extensions)
            {
                foreach (string allowed in filter.Extensions)
                {
                    if (allowed == "*" || string.Equals(allowed, extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return new[] { path };
                    }
                }
            }

            return new string[0];
        }
    }
}
