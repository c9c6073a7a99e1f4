/*
 * Decides whether a piece may be acted on by the local player: it must still match its snapshot,
 * must not belong to an excluded prefab, and must lie within the hammer range. Ignored ids,
 * excluded prefabs and range are read from configuration once per instance, so creating a new
 * Scanner picks up changed settings.
 */
using ServerDevcommands;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SmartPipette
{
    internal sealed class Scanner
    {
        private readonly HashSet<string> components = new HashSet<string>();
        private readonly HashSet<int> excluded;
        private readonly string[] ignored;
        private readonly float reach;
        private HashSet<int> included;
        private string key;

        internal Scanner()
        {
            // Built-in ignored ids are joined with the configured comma list, and blank entries
            // are dropped.
            ignored = InfinityHammer.Configuration.IgnoredIds
                .Concat(ServerDevcommands.Parse.Split(InfinityHammer.Configuration.configToolIgnoredIds.Value, ','))
                .Where(v => v.Length != 0).ToArray();
            excluded = Service.Selector.GetAllPrefabs(ignored);
            reach = InfinityHammer.Configuration.Range;
        }

        internal bool Allowed(PieceRef p)
        {
            if (p == null || !p.Live() || excluded.Contains(p.View.GetZDO().GetPrefab()))
            {
                return false;
            }
            return InRange(p.Position);
        }

        private bool InRange(Vector3 pos)
        {
            // Squared distances avoid a square root; with reach 50, a piece 49 away gives 2401 ≤
            // 2500 and passes.
            return (Player.m_localPlayer.transform.position - pos).sqrMagnitude <= reach * reach;
        }

        internal PieceRef Aim()
        {
            // A range of zero or below turns aiming off completely.
            if (reach <= 0f)
            {
                return null;
            }

            // The hover lookup uses the same range and ignored ids, and its result still goes
            // through the full Allowed check.
            PieceRef piece = PieceRef.From(Service.Selector.GetHovered(reach, Array.Empty<string>(), ignored));
            return Allowed(piece) ? piece : null;
        }

        internal PieceRef[] Scan(HashSet<string> ids)
        {
            // The prefab hashes of the ids are looked up again only when the id set changes; an
            // empty set or a range of zero or below matches nothing.
            string wanted = string.Join(",", ids.OrderBy(v => v, StringComparer.OrdinalIgnoreCase));
            if (included == null || key != wanted)
            {
                included = Service.Selector.GetAllPrefabs(ids.ToArray());
                key = wanted;
            }
            if (included.Count == 0 || reach <= 0f)
            {
                return Array.Empty<PieceRef>();
            }

            return Service.Selector.GetNearby(ids.ToArray(), components, ignored, Player.m_localPlayer.transform.position,
                    new Service.Range<float>(0f, reach), null)
                .Where(v => included.Contains(v.GetZDO().GetPrefab())).Select(PieceRef.From).Where(Allowed).ToArray();
        }
    }
}
