/*
 * Stand-in for the Server Devcommands mod, which cannot run here: only the members that src/
 * calls. Permissions refuse a command whose words start with a denied entry, and aliases replace
 * a command's first word and may expand it into several commands separated by ';'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServerDevcommands
{
    public static class PermissionApi
    {
        public static readonly HashSet<string> Denied = new HashSet<string>();

        public static bool IsCommandAllowed(string command)
        {
            return !Denied.Any(d => command == d || command.StartsWith(d + " ", StringComparison.Ordinal));
        }
    }

    public static class Parse
    {
        /// <summary>Splits and trims, keeping empty entries.</summary>
        public static string[] Split(string text, char separator)
        {
            return text.Split(separator).Select(s => s.Trim()).ToArray();
        }
    }

    public static class Helper
    {
        public static string GetPrefabName(int hash)
        {
            return ZNetScene.instance.prefabs.TryGetValue(hash, out string name) ? name : string.Empty;
        }
    }

    public static class TryRunCommand
    {
        public static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>();

        public static IEnumerable<string> Expand(string command)
        {
            foreach (string part in Parse.Split(command, ';').Where(p => p.Length != 0))
            {
                string[] words = part.Split(new[] { ' ' }, 2);
                if (!Aliases.TryGetValue(words[0], out string alias)) { yield return part; continue; }
                foreach (string expanded in Expand(alias + (words.Length > 1 ? " " + words[1] : string.Empty)))
                    yield return expanded;
            }
        }
    }
}
