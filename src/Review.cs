/*
 * Holds a snapshot of items for a timed confirmation. The constructor copies the items and sets a
 * deadline eight seconds after the given time, ObserveRelease records that the button has been let
 * go, and Confirm gives exactly one answer per review.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartPipette
{
    // Stages a set for 8 seconds. The button must be released before the confirming
    // click, and every staged item must still be valid.
    internal sealed class Review<T>
    {
        private readonly T[] snapshot;
        internal readonly float Until;
        private bool released;
        private bool consumed;

        internal Review(IEnumerable<T> items, float now)
        {
            snapshot = items.ToArray();
            // An empty snapshot is refused; otherwise, because All returns true for an empty
            // array, nothing would be checked during confirmation.
            if (snapshot.Length == 0) throw new ArgumentException("Empty review");
            Until = now + 8f;
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the staged snapshot.
        /// </summary>
        internal T[] Read() { return (T[])snapshot.Clone(); }

        internal void ObserveRelease(bool up)
        {
            if (up) released = true;
        }

        internal bool Confirm(float now, bool up, Func<T, bool> valid)
        {
            if (consumed) return false; // one review consumes on the first checked click
            consumed = true;
            // Succeeds only before the deadline, after a release has been seen, with the button up
            // now, and when every staged item passes valid; a failed attempt still uses up the
            // review.
            return now < Until && released && up && snapshot.All(valid);
        }
    }
}
