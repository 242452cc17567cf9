// Replacement for the maker's settings library (PreferencesCrm): the entry last selected in each
// folder, kept while the program runs.
using System.Collections.Generic;

namespace PreferencesCrm
{
    public static class LastSelectedList
    {
        private static Dictionary<string, string> selected = new Dictionary<string, string>();

        /// <summary>A null folder is the top level.</summary>
        public static void SetSelected(string folder, string path)
        {
            selected[folder ?? string.Empty] = path;
        }

        public static bool TryFindSelected(string folder, out string path)
        {
            return selected.TryGetValue(folder ?? string.Empty, out path);
        }
    }
}
