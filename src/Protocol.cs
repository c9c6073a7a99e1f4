/*
 * Builds and checks the hammer anchor command used for transfers. Safe accepts ids of 1 to 128
 * characters that start with a letter, digit or underscore and may then also contain dots and
 * hyphens, so an id cannot inject spaces or extra arguments into a command.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SmartPipette
{
    // Character-safe IDs and deliberately tiny/finite anchors: the native command
    // reselects and verifies the same selection.
    internal static class Protocol
    {
        private static readonly Regex Literal = new Regex(@"\A[a-zA-Z0-9_][a-zA-Z0-9_.-]{0,127}\z",
            RegexOptions.CultureInvariant);

        internal static bool Safe(string id) { return id != null && Literal.IsMatch(id); }

        private static string Format(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value)) throw new System.ArgumentException("Invalid position");
            // The round-trip format with invariant culture keeps a dot as the decimal separator
            // and reproduces the exact float value.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static string Anchor(string id, float x, float y, float z, bool move)
        {
            if (!Safe(id)) throw new System.ArgumentException("Invalid piece id");
            // Coordinates are written in the order x, z, then y lowered by 0.025; for example, a
            // piece at (10, 2, 5) gives from=10,5 followed by a y of about 1.975, with
            // circle=0.025 and height=0.05.
            return "hammer" + (move ? " pick" : string.Empty) + " include=" + id + " from=" +
                Format(x) + "," + Format(z) + "," + Format(y - 0.025f) + " circle=0.025 height=0.05";
        }

        internal static bool Exact<T>(IEnumerable<T> expected, IEnumerable<T> anchor, IEnumerable<T> marks)
        {
            HashSet<T> set = new HashSet<T>(expected);
            T[] actual = anchor.ToArray();
            // An empty expected set or an empty anchor result never matches, so marks alone cannot
            // pass; otherwise the anchor result and the marks together must equal the expected set
            // exactly.
            if (set.Count == 0 || actual.Length == 0) return false;
            HashSet<T> rebuilt = new HashSet<T>(actual);
            rebuilt.UnionWith(marks);
            return rebuilt.SetEquals(set);
        }
    }
}
