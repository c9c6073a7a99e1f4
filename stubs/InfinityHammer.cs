/*
 * Stand-in for the Infinity Hammer mod, which cannot run here: only the members that src/ calls,
 * plus HammerCommand.Register, which the mod would run at its own start, and Selection.Place, its
 * hook for a click with the hammer. The "hammer" command selects the pieces of the given ids in a
 * circle and height band together with the marked pieces; with pick it also removes the originals.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Service;
using ServerDevcommands;
using UnityEngine;

namespace InfinityHammer
{
    public static class Configuration
    {
        public static bool Enabled = true, ToolsEnabled = true, IncludeTerrainHeight, IncludeTerrainPaint;
        public static float Range = 50f;
        public static readonly List<string> IgnoredIds = new List<string> { "Player" };
        public static readonly BepInEx.Configuration.ConfigEntry<string> configToolIgnoredIds =
            new BepInEx.Configuration.ConfigFile().Bind("Tools", "Ignored ids", string.Empty, string.Empty);
    }

    public sealed class ToolData
    {
        public string name, icon, highlight, description, command;
    }

    public sealed class Tool
    {
        public readonly ToolData Data;
        public Tool(ToolData data) { Data = data; }
    }

    public class BaseSelection
    {
        public bool SingleUse { get; protected set; }
        public virtual void AfterPlace(GameObject marker) { }
    }

    public class ToolSelection : BaseSelection
    {
        public readonly Tool Tool;
        public ToolSelection(Tool tool) { Tool = tool; }
    }

    /// <summary>The pieces the hammer holds after a copy or pickup; a pickup is placed once.</summary>
    public sealed class ObjectSelection : BaseSelection
    {
        public readonly List<ZDO> Objects;
        public ObjectSelection(IEnumerable<ZDO> objects, bool singleUse) { Objects = objects.ToList(); SingleUse = singleUse; }
        public override void AfterPlace(GameObject marker) { if (SingleUse) Selection.Clear(); }
    }

    public static class Selection
    {
        static BaseSelection current = new BaseSelection();
        public static BaseSelection Get() { return current; }
        public static void Clear() { current = new BaseSelection(); }
        public static void CreateGhost(BaseSelection selection) { current = selection; }

        /// <summary>A click with the hammer places a bare marker and hands it to the selection.</summary>
        public static void Place() { current.AfterPlace(new GameObject("marker")); }
    }

    public static class Hammer
    {
        /// <summary>The hammer's chosen piece: "repair" or "empty".</summary>
        public static string Piece = "empty";
        public static bool HasHammer(Player player) { return player.hammer; }
        public static void SelectRepair() { Piece = "repair"; }
        public static void SelectEmpty() { Piece = "empty"; }
    }

    public static class HammerMark
    {
        public static HashSet<WearNTear> MarkedPieces = new HashSet<WearNTear>();
        public static void ClearMarked() { MarkedPieces = new HashSet<WearNTear>(); }
        public static IEnumerable<ZNetView> GetMarkedAsViews() { return MarkedPieces.Where(w => w).Select(w => w.GetComponent<ZNetView>()); }
    }

    /// <summary>Reads "hammer [pick] include=a,b ignore=c from=x,z,y circle=r or r1-r2 height=h".</summary>
    public sealed class HammerParameters
    {
        public bool Pick;
        public string[] Included = new string[0], Ignored = new string[0];
        public readonly HashSet<string> Components = new HashSet<string>();
        public Vector3 Position;
        public Range<float> Radius;
        public float? Height;

        public HammerParameters(Terminal.ConsoleEventArgs args)
        {
            foreach (string arg in args.Args.Skip(1))
            {
                string[] pair = Parse.Split(arg, '=');
                string value = pair.Length > 1 ? pair[1] : string.Empty;
                if (pair[0] == "pick") Pick = true;
                else if (pair[0] == "include") Included = Parse.Split(value, ',');
                else if (pair[0] == "ignore") Ignored = Parse.Split(value, ',');
                else if (pair[0] == "height") Height = Number(value);
                else if (pair[0] == "from")
                {
                    float[] xzy = Parse.Split(value, ',').Select(Number).ToArray();
                    Position = new Vector3(xzy[0], xzy.Length > 2 ? xzy[2] : 0f, xzy[1]);
                }
                else if (pair[0] == "circle")
                {
                    float[] r = Parse.Split(value, '-').Select(Number).ToArray();
                    Radius = new Range<float>(r.Length > 1 ? r[0] : 0f, r[r.Length - 1]);
                }
            }
        }

        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
    }

    public static class HammerCommand
    {
        public static void Register()
        {
            new Terminal.ConsoleCommand("hammer", args =>
            {
                var param = new HammerParameters(args);
                if (param.Radius == null) return;
                ZNetView[] views = Selector.GetNearby(param.Included, param.Components, param.Ignored,
                    param.Position, param.Radius, param.Height).Union(HammerMark.GetMarkedAsViews()).ToArray();
                if (views.Length == 0) return;
                var selection = new ObjectSelection(views.Select(v => v.GetZDO()), param.Pick);
                if (param.Pick) foreach (ZNetView view in views) Object.Destroy(view.gameObject);
                Selection.CreateGhost(selection);
            });
        }
    }
}

namespace Service
{
    public sealed class Range<T>
    {
        public readonly T Min, Max;
        public Range(T min, T max) { Min = min; Max = max; }
    }

    /// <summary>Finds networked objects in ZNetScene by prefab name, ignoring case.</summary>
    public static class Selector
    {
        static bool Named(ZNetView view, string[] ids)
        {
            return ids.Contains(Helper.GetPrefabName(view.GetZDO().GetPrefab()), System.StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Objects of the included ids (all when none), not ignored, carrying every named
        /// component, within the radius band around the position and from its y up to the height.</summary>
        public static ZNetView[] GetNearby(string[] included, HashSet<string> components, string[] ignored,
            Vector3 position, Range<float> radius, float? height)
        {
            return ZNetScene.instance.views.Where(v => v && v.IsValid() && (included.Length == 0 || Named(v, included)) &&
                !Named(v, ignored) && components.All(c => v.gameObject.components.Any(x => x.GetType().Name == c))).Where(v =>
                {
                    Vector3 d = v.GetZDO().GetPosition() - position;
                    float flat = (float)System.Math.Sqrt(d.x * d.x + d.z * d.z);
                    return flat >= radius.Min && flat <= radius.Max && (height == null || (d.y >= 0f && d.y <= height));
                }).ToArray();
        }

        /// <summary>The object under the local player's crosshair when it is within range.</summary>
        public static ZNetView GetHovered(float range, string[] included, string[] ignored)
        {
            Player player = Player.m_localPlayer;
            ZNetView view = player && player.hovering ? player.hovering.GetComponent<ZNetView>() : null;
            if (!view || !view.IsValid() || (player.transform.position - view.GetZDO().GetPosition()).sqrMagnitude > range * range)
                return null;
            return (included.Length == 0 || Named(view, included)) && !Named(view, ignored) ? view : null;
        }

        public static HashSet<int> GetAllPrefabs(string[] ids)
        {
            return new HashSet<int>(ZNetScene.instance.prefabs.Where(p => ids.Contains(p.Value, System.StringComparer.OrdinalIgnoreCase)).Select(p => p.Key));
        }
    }
}
