/*
 * Plays the host's part for the plug-in: it starts a fresh world of the stand-ins, creates the
 * Plugin, lets the caller set config values, calls Awake, and then runs frames (LateUpdate, then
 * OnGUI) with the keys given, returning the panel's lines.
 */
using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using InfinityHammer;
using ServerDevcommands;
using SmartPipette;
using UnityEngine;

public sealed class Host
{
    public readonly Plugin Plugin = new Plugin();
    /// <summary>Keys held down across frames, such as a modifier.</summary>
    public readonly HashSet<KeyCode> Hold = new HashSet<KeyCode>();

    public Host(Action<ConfigFile> configure = null)
    {
        Input.Held.Clear(); Input.Pressed.Clear();
        Time.unscaledTime = 0f; Time.frameCount = 0;
        Hud.pieceSelection = Console.visible = TextInput.visible = InventoryGui.visible = Menu.visible = false;
        Configuration.Enabled = Configuration.ToolsEnabled = true;
        Configuration.IncludeTerrainHeight = Configuration.IncludeTerrainPaint = false;
        Configuration.Range = 50f;
        PermissionApi.Denied.Clear(); TryRunCommand.Aliases.Clear(); PrivateArea.all.Clear();
        Selection.Clear(); HammerMark.ClearMarked();
        HammerCommand.Register();
        ZNetScene.instance = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        configure?.Invoke(Plugin.Config);
        Chainloader.Send(Plugin, "Awake");
    }

    public ZNetView Spawn(string prefab, float x, float z, float y = 0f)
    {
        return ZNetScene.instance.Spawn(prefab, new Vector3(x, y, z));
    }

    public void Aim(ZNetView piece) { Player.m_localPlayer.hovering = piece ? piece.gameObject : null; }

    /// <summary>A click with the hammer, with Left Alt held for a pickup.</summary>
    public void Click(bool alt = false)
    {
        if (alt) Input.Held.Add(KeyCode.LeftAlt);
        Selection.Place();
    }

    /// <summary>Runs one frame a tenth of a second long with these keys going down, and returns
    /// the panel's lines.</summary>
    public string Frame(params KeyCode[] down)
    {
        Input.Pressed.Clear(); Input.Pressed.UnionWith(down);
        Input.Held.Clear(); Input.Held.UnionWith(Hold); Input.Held.UnionWith(down);
        Time.frameCount++; Time.unscaledTime += 0.1f;
        Chainloader.Send(Plugin, "LateUpdate");
        GUI.Labels.Clear();
        Chainloader.Send(Plugin, "OnGUI");
        return string.Join("\n", GUI.Labels);
    }

    public void Quit() { Chainloader.Send(Plugin, "OnDestroy"); }
}
