/*
 * Keeps three material sets: Focus for the latest sample, Mix for an edited combination, and Hand
 * for individually painted items of any type. Sampling or loading replaces Focus and leaves both
 * mix and paint modes. Editing or merging changes Mix and switches to mix mode, while brushing or
 * capturing switches to paint mode. Group expands an id to its whole roof or beam family, and
 * Active and Mode report which set and label currently apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartPipette
{
    // Material memory: a focus set, a mix set and a paintable hand of items.
    internal sealed class Palette<T>
    {
        internal static readonly string[] Shingles = { "darkwood_roof", "darkwood_roof_45",
            "darkwood_roof_top", "darkwood_roof_top_45", "darkwood_roof_icorner",
            "darkwood_roof_icorner_45", "darkwood_roof_ocorner", "darkwood_roof_ocorner_45" };

        internal static readonly string[] Iron = { "woodiron_pole", "woodiron_beam",
            "woodiron_beam_26", "woodiron_beam_45", "woodiron_beam_67" };

        internal static readonly string[] Thatch = { "wood_roof", "wood_roof_45",
            "wood_roof_top", "wood_roof_top_45", "wood_roof_icorner",
            "wood_roof_icorner_45", "wood_roof_ocorner", "wood_roof_ocorner_45" };

        /// <summary>
        /// Id sets compare ignoring case, so "Wood_Roof" and "wood_roof" count as one entry; Hand
        /// uses the item type's default equality.
        /// </summary>
        private static readonly StringComparer Match = StringComparer.OrdinalIgnoreCase;

        internal readonly List<string[]> Families = new List<string[]> { Shingles, Iron, Thatch };
        internal readonly HashSet<string> Focus = new HashSet<string>(Match);
        internal readonly HashSet<string> Mix = new HashSet<string>(Match);
        internal readonly HashSet<T> Hand = new HashSet<T>();

        internal bool Mixed { get; private set; }
        internal bool Painting { get; private set; }
        internal HashSet<string> Active { get { return Mixed ? Mix : Focus; } }
        /// <summary>
        /// Paint takes priority over mix; otherwise Focus reads GROUP with two or more ids, and
        /// SOLO with one or none.
        /// </summary>
        internal string Mode { get { return Painting ? "PAINT" : Mixed ? "MIX" : Focus.Count > 1 ? "GROUP" : "SOLO"; } }

        internal string[] Group(string id)
        {
            // Returns the first family containing the id ignoring case, so "WOOD_ROOF_45" yields
            // the whole Thatch array; an unknown id yields a one-element array holding just that
            // id.
            return Families.FirstOrDefault(f => f.Contains(id, Match)) ?? new[] { id };
        }

        internal void Sample(string id, bool group)
        {
            if (!Protocol.Safe(id)) return;
            Load(group ? Group(id) : new[] { id });
        }

        internal void Load(IEnumerable<string> ids)
        {
            string[] all = ids.ToArray();
            // An empty list, or any id failing Protocol.Safe, leaves Focus and both modes
            // untouched.
            if (all.Length == 0 || !all.All(Protocol.Safe)) return;
            Focus.Clear();
            Focus.UnionWith(all);
            Mixed = Painting = false;
        }

        internal void Edit(string id, bool group, bool remove)
        {
            if (!Protocol.Safe(id)) return;
            string[] all = group ? Group(id) : new[] { id };
            // Removing a group takes every family member out of Mix, including members that were
            // added one by one.
            if (remove) Mix.ExceptWith(all);
            else Mix.UnionWith(all);
            Mixed = true;
            Painting = false;
        }

        // Adds or removes the focus selection in Mix.
        internal void MergeFocus(bool remove)
        {
            if (Focus.Count == 0) return;
            if (remove) Mix.ExceptWith(Focus);
            else Mix.UnionWith(Focus);
            Mixed = true;
            Painting = false;
        }

        internal void Swap()
        {
            // Leaves paint mode and flips between Focus and Mix without changing the contents of
            // either set.
            Painting = false;
            Mixed = !Mixed;
        }

        internal void TogglePaint() { Painting = !Painting; }

        internal void Brush(T item, bool erase)
        {
            Painting = true;
            if (erase) Hand.Remove(item);
            else Hand.Add(item);
        }

        internal void Capture(IEnumerable<T> items, bool erase)
        {
            Painting = true;
            if (erase) Hand.ExceptWith(items);
            else Hand.UnionWith(items);
        }

        internal void Clear()
        {
            // Empties only the set in current use: Hand while painting, otherwise whichever of Mix
            // or Focus is active.
            if (Painting) Hand.Clear();
            else Active.Clear();
        }

        /// <summary>
        /// Focus and Mix survive the end of a world; only the painted hand and paint mode are
        /// reset.
        /// </summary>
        internal void EndWorld() { Hand.Clear(); Painting = false; }

        internal static string[] ParseList(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new string[0];
            // Entries are trimmed and deduplicated ignoring case; a single entry failing
            // Protocol.Safe, such as "b!" in "a, b!", rejects the whole list.
            string[] ids = text.Split(',').Select(s => s.Trim()).Distinct(Match).ToArray();
            return ids.All(Protocol.Safe) ? ids : new string[0];
        }
    }
}
