/*
 * Wraps a networked building piece together with a snapshot of its network id, prefab hash,
 * position and rotation, taken when the reference is created. From narrows a view down to building
 * pieces that have WearNTear, are not characters or item drops, and whose prefab name passes
 * Protocol.Safe. Live later compares that snapshot with the current ZDO, so a piece that was
 * moved, rotated, replaced or destroyed since selection is rejected before any command uses it.
 */
using ServerDevcommands;
using System;
using UnityEngine;

namespace SmartPipette
{
    internal sealed class PieceRef
    {
        internal readonly ZNetView View;
        internal readonly WearNTear Wear;
        internal readonly string Name;
        internal readonly Vector3 Position;
        private readonly Quaternion rotation;
        private readonly ZDOID uid;
        private readonly int hash;

        private PieceRef(ZNetView view, WearNTear wear, string name)
        {
            View = view;
            Wear = wear;
            Name = name;
            ZDO zdo = view.GetZDO();
            uid = zdo.m_uid;
            hash = zdo.GetPrefab();
            Position = zdo.GetPosition();
            rotation = zdo.GetRotation();
        }

        internal static PieceRef From(ZNetView view)
        {
            if (!view || !view.IsValid() || !view.GetComponent<Piece>())
            {
                return null;
            }

            WearNTear wear = view.GetComponent<WearNTear>();
            if (!wear || view.GetComponent<Character>() || view.GetComponent<ItemDrop>())
            {
                return null;
            }

            string name = Helper.GetPrefabName(view.GetZDO().GetPrefab());
            return Protocol.Safe(name) ? new PieceRef(view, wear, name) : null;
        }

        internal bool Live()
        {
            if (!View || !Wear || !View.IsValid())
            {
                return false;
            }

            ZDO zdo = View.GetZDO();
            // All four snapshot values must still match; even a rotation change alone makes the
            // reference stale.
            return uid.Equals(zdo.m_uid) && hash == zdo.GetPrefab() && Position.Equals(zdo.GetPosition()) &&
                rotation.Equals(zdo.GetRotation());
        }

        public override bool Equals(object other)
        {
            PieceRef piece = other as PieceRef;
            // Equality needs both the same network id and the same ZNetView instance, while the
            // hash uses only the id, so equal references always share a hash.
            return piece != null && uid.Equals(piece.uid) && ReferenceEquals(View, piece.View);
        }

        public override int GetHashCode() { return uid.GetHashCode(); }
    }
}
