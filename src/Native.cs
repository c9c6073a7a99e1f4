/*
 * Hands a chosen set of pieces to the hammer's own command, so the hammer ends up holding them as
 * a copy or, when move is set, as a pickup. Transfer runs Check, revalidates every piece against a
 * fresh Scanner and ward access, then tries up to eight pieces as anchors. Each anchor command is
 * expanded, permission-checked and parsed to confirm it targets only that piece's tiny circle.
 * Wanted pieces outside the anchor's reach are placed temporarily in the hammer's marked set, the
 * union is compared with the wanted set, the command runs, and the previous marks are restored in
 * a finally block.
 */
using InfinityHammer;
using ServerDevcommands;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SmartPipette
{
    internal static class Native
    {
        internal static void Check(bool move)
        {
            // Pickup requires the "hammer pick" permission, while copying requires only "hammer".
            if (!Configuration.Enabled || !Configuration.ToolsEnabled || !PermissionApi.IsCommandAllowed(move ? "hammer pick" : "hammer"))
            {
                throw new InvalidOperationException("Enable Infinity Hammer tools and check hammer permissions.");
            }
            // Transfer borrows the marked set for its own pieces, so any leftover mark stops it
            // before it starts.
            if (HammerMark.MarkedPieces.Count != 0)
            {
                throw new InvalidOperationException("Old hammer marks. Shift + Backspace clears those marks.");
            }
            if (Configuration.IncludeTerrainHeight || Configuration.IncludeTerrainPaint)
            {
                throw new InvalidOperationException("Turn off Include terrain height and paint in Infinity Hammer.");
            }
        }

        internal static void Transfer(PieceRef[] pieces, bool move, int limit)
        {
            Check(move);
            // Empty sets and sets larger than the caller's limit are refused before any world
            // lookup.
            if (pieces.Length == 0 || pieces.Length > limit)
            {
                throw new InvalidOperationException("Check piece count.");
            }

            // A fresh Scanner rereads range and ignored ids, so settings changed since the
            // selection was made apply here.
            Scanner fresh = new Scanner();
            foreach (PieceRef piece in pieces)
            {
                if (!fresh.Allowed(piece) || !PrivateArea.CheckAccess(piece.Position, 0f, false, false))
                {
                    throw new InvalidOperationException("Selection changed, out of reach or warded. Try again.");
                }
                // Containers are refused only when picking up; copying them is allowed.
                if (move && piece.View.GetComponent<Container>())
                {
                    throw new InvalidOperationException("Container pickup is disabled. Remove storage from the set.");
                }
            }

            HashSet<ZNetView> wanted = new HashSet<ZNetView>(pieces.Select(p => p.View));
            // Two PieceRefs sharing one view collapse to a single entry in the set, and the count
            // comparison catches this.
            if (wanted.Count != pieces.Length)
            {
                throw new InvalidOperationException("Duplicate piece. Select again.");
            }

            // Only the first eight pieces are tried as origins; an origin is skipped when its
            // circle misses it or also catches a piece that is not wanted.
            foreach (PieceRef origin in pieces.Take(8))
            {
                Vector3 pos = origin.Position;
                string anchor = Protocol.Anchor(origin.Name, pos.x, pos.y, pos.z, move);
                string[] echo = TryRunCommand.Expand(anchor).ToArray();
                // Alias expansion must return the anchor unchanged and as a single command, so an
                // alias cannot rewrite or extend what runs.
                if (echo.Length != 1 || echo[0] != anchor)
                {
                    throw new InvalidOperationException("A command alias changed hammer. Check your aliases.");
                }
                if (!PermissionApi.IsCommandAllowed(anchor))
                {
                    throw new InvalidOperationException("Hammer command denied by current permissions.");
                }

                HammerParameters param = new HammerParameters(new Terminal.ConsoleEventArgs(anchor, Console.instance, Terminal.commands["hammer"]));
                // The parsed parameters must reproduce the anchor exactly: pick flag equal to
                // move, a single include id equal to the piece name ignoring case, height 0.05 and
                // a circle radius of 0.025.
                if (param.Radius == null || param.Pick != move || param.Included.Length != 1 ||
                    !string.Equals(param.Included[0], origin.Name, StringComparison.OrdinalIgnoreCase) || param.Height != 0.05f ||
                    param.Radius.Max != 0.025f)
                {
                    throw new InvalidOperationException("Hammer parser mismatch. No action taken.");
                }

                ZNetView[] baseSet = Service.Selector.GetNearby(param.Included, param.Components, param.Ignored,
                    param.Position, param.Radius, param.Height);
                if (!baseSet.Contains(origin.View) || baseSet.Any(v => !wanted.Contains(v)))
                {
                    continue;
                }

                // Every wanted piece outside the anchor's own result is supplied as a mark, so the
                // anchor result plus the marks should equal the wanted set.
                HashSet<WearNTear> marks = new HashSet<WearNTear>(pieces.Where(p => !baseSet.Contains(p.View)).Select(p => p.Wear));
                // The current marks are saved and restored around the command so the player's
                // marks are left as they were; the count check repeats Check's rule in case marks
                // appeared since then.
                HashSet<WearNTear> saved = HammerMark.MarkedPieces;
                if (saved.Count != 0)
                {
                    throw new InvalidOperationException("Clear existing hammer marks.");
                }

                try
                {
                    HammerMark.MarkedPieces = marks;
                    if (!Protocol.Exact(wanted, baseSet, HammerMark.GetMarkedAsViews()))
                    {
                        throw new InvalidOperationException("Preview mismatch. Select again.");
                    }
                    // The command runs only after Protocol.Exact confirms that the anchor result
                    // plus the marks equals the wanted set, with nothing extra and nothing
                    // missing.
                    Console.instance.TryRunCommand(anchor, false, false);
                }
                finally
                {
                    HammerMark.MarkedPieces = saved;
                }

                ObjectSelection selected = Selection.Get() as ObjectSelection;
                // The hammer selection must hold one object per piece and be single-use exactly
                // when picking up; by this point the command has already run.
                if (selected == null || selected.Objects.Count != pieces.Length || selected.SingleUse != move)
                {
                    throw new InvalidOperationException("Check F5 and the world before retrying. Unexpected hammer result.");
                }
                return;
            }

            // This is reached when every origin tried either missed itself or caught an unwanted
            // piece.
            throw new InvalidOperationException("Overlapping origins. Include the coincident pieces or change selection.");
        }
    }
}
