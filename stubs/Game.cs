/*
 * Stand-in for the game's own types, which cannot run here: only the members that src/ calls, plus
 * public fields for the state a host sets (menus open, the player's aim, wards). ZNetScene.Spawn
 * places a networked build piece; each has a ZDO holding its id, prefab hash, position and
 * rotation, and Terminal runs the console commands that are registered in Terminal.commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct ZDOID
{
    public readonly long id;
    public ZDOID(long id) { this.id = id; }
}

public sealed class ZDO
{
    public ZDOID m_uid;
    public int prefab;
    public Vector3 position;
    public Quaternion rotation;
    public int GetPrefab() { return prefab; }
    public Vector3 GetPosition() { return position; }
    public Quaternion GetRotation() { return rotation; }
}

public sealed class ZNetView : MonoBehaviour
{
    internal ZDO zdo;
    public ZDO GetZDO() { return zdo; }
    public bool IsValid() { return zdo != null; }
}

public sealed class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public readonly List<ZNetView> views = new List<ZNetView>();
    internal readonly Dictionary<int, string> prefabs = new Dictionary<int, string>();
    long lastId;

    /// <summary>Places a build piece of the named prefab: a ZNetView with Piece and WearNTear.</summary>
    public ZNetView Spawn(string prefab, Vector3 position)
    {
        int hash = StringComparer.Ordinal.GetHashCode(prefab);
        prefabs[hash] = prefab;
        var go = new GameObject(prefab);
        go.transform.position = position;
        var view = go.AddComponent<ZNetView>();
        view.zdo = new ZDO { m_uid = new ZDOID(++lastId), prefab = hash, position = position, rotation = Quaternion.identity };
        go.AddComponent<Piece>();
        go.AddComponent<WearNTear>();
        views.Add(view);
        return view;
    }
}

public sealed class Piece : MonoBehaviour { }
public sealed class Container : MonoBehaviour { }
public sealed class ItemDrop : MonoBehaviour { }

public sealed class WearNTear : MonoBehaviour
{
    public bool highlighted;
    public void Highlight() { highlighted = true; }
    public void ResetHighlight() { highlighted = false; }
}

public class Character : MonoBehaviour { }

public sealed class Player : Character
{
    public static Player m_localPlayer;
    /// <summary>Whether a build hammer is equipped, whether the player is dead, and the object under
    /// the crosshair.</summary>
    public bool hammer = true, dead;
    public GameObject hovering;
    public bool InPlaceMode() { return hammer; }
    public bool TakeInput() { return !dead; }
    public bool IsDead() { return dead; }
    public void SetupPlacementGhost() { }
}

/// <summary>A ward: it refuses access within its radius unless the player is permitted.</summary>
public sealed class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> all = new List<PrivateArea>();
    public float radius = 10f;
    public bool permitted;

    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        return all.All(a => !a || a.permitted || (a.transform.position - point).sqrMagnitude > (a.radius + radius) * (a.radius + radius));
    }
}

public static class Hud { public static bool pieceSelection; public static bool IsPieceSelectionVisible() { return pieceSelection; } }
public static class TextInput { public static bool visible; public static bool IsVisible() { return visible; } }
public static class InventoryGui { public static bool visible; public static bool IsVisible() { return visible; } }
public static class Menu { public static bool visible; public static bool IsVisible() { return visible; } }

public class Terminal
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public sealed class ConsoleCommand
    {
        internal readonly Action<ConsoleEventArgs> action;
        /// <summary>A new command registers itself under its name.</summary>
        public ConsoleCommand(string name, Action<ConsoleEventArgs> action) { this.action = action; commands[name] = this; }
    }

    public sealed class ConsoleEventArgs
    {
        public readonly string[] Args;
        public ConsoleEventArgs(string line, Terminal context, ConsoleCommand command)
        {
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>Echoes the line and runs the command named by its first word.</summary>
    public void TryRunCommand(string text, bool silentFail, bool skipAllowedCheck)
    {
        System.Console.WriteLine("> " + text);
        string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || !commands.TryGetValue(words[0], out ConsoleCommand command)) {
            if (!silentFail) System.Console.WriteLine("Unknown command " + text);
            return;
        }
        if (skipAllowedCheck || ServerDevcommands.PermissionApi.IsCommandAllowed(text))
            command.action(new ConsoleEventArgs(text, this, command));
    }
}

public sealed class Console : Terminal
{
    public static readonly Console instance = new Console();
    public static bool visible;
    public static bool IsVisible() { return visible; }
}
