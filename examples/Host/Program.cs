// A tour of every job: builds a small scene of pieces, runs the plug-in frame by frame, and prints
// the panel after each step, with the highlighted pieces and what the hammer holds.
using System;
using System.Linq;
using InfinityHammer;
using UnityEngine;

var host = new Host(config => config.Bind("General", "Extra families", "", "").Value = "stone_wall,stone_pillar");
for (int x = 0; x < 3; x++) host.Spawn("wood_roof", x, 0f);
var roof45 = host.Spawn("wood_roof_45", 0f, 2f);
// ZNetScene keeps views in spawn order, so index 0 is the wood_roof at x 0, the first one the loop
// spawned.
var roof = ZNetScene.instance.views[0];
var wall = host.Spawn("stone_wall", 4f, 0f);
host.Spawn("stone_pillar", 5f, 0f);
var pole = host.Spawn("woodiron_pole", 6f, 0f);
host.Spawn("darkwood_roof", 7f, 0f);
host.Spawn("piece_chest_wood", 8f, 0f).gameObject.AddComponent<Container>();

void Step(string job, string panel)
{
    // The v && test uses the implicit bool, so views destroyed by a pickup are skipped rather than
    // read.
    int lit = ZNetScene.instance.views.Count(v => v && v.GetComponent<WearNTear>().highlighted);
    // With nothing held, Selection.Get returns a plain BaseSelection and falls to the nothing
    // branch; SingleUse tells a pickup from a copy.
    System.Console.WriteLine("== " + job + "  (highlighted " + lit + ", hammer holds " +
        (Selection.Get() is ObjectSelection held ? held.Objects.Count + (held.SingleUse ? " picked up" : " copied") : "nothing") + ")");
    foreach (string line in panel.Split('\n')) System.Console.WriteLine("   | " + line);
}

host.Aim(roof);
Step("F7 opens the tool", host.Frame(KeyCode.F7) + "\n" + host.Frame());
Step("U samples the aimed type", host.Frame(KeyCode.U));
// Hold persists because every Frame rebuilds Input.Held from Hold plus that frame's keys, so Shift
// stays down until Hold.Clear.
host.Hold.Add(KeyCode.LeftShift);
Step("Shift+U samples its family", host.Frame(KeyCode.U));
host.Hold.Clear(); host.Aim(wall);
Step("I adds the aimed type to the mix", host.Frame(KeyCode.I));
host.Hold.Add(KeyCode.LeftControl);
Step("Ctrl+I adds its family (config Extra families)", host.Frame(KeyCode.I));
host.Hold.Add(KeyCode.LeftShift);
Step("Ctrl+Shift+I removes that family", host.Frame(KeyCode.I));
host.Hold.Clear();
Step("O swaps to focus", host.Frame(KeyCode.O));
host.Hold.Add(KeyCode.LeftControl);
Step("Ctrl+O adds focus to the mix", host.Frame(KeyCode.O));
host.Hold.Clear(); host.Aim(pole);
Step("H paints the aimed piece", host.Frame(KeyCode.H));
host.Aim(roof45);
Step("H sweeps on to another", host.Frame(KeyCode.H));
host.Hold.Add(KeyCode.LeftShift);
Step("Shift+H erases it", host.Frame(KeyCode.H));
host.Hold.Clear();
Step("P returns to the area", host.Frame(KeyCode.P));
host.Hold.Add(KeyCode.LeftControl);
Step("Ctrl+P adds the area to paint", host.Frame(KeyCode.P));
host.Hold.Clear();
Step("P returns to the area", host.Frame(KeyCode.P));
Step("] loads preset 1", host.Frame(KeyCode.RightBracket));
Step("[ goes back to preset 5, empty", host.Frame(KeyCode.LeftBracket));
host.Aim(roof);
host.Frame(KeyCode.U);
Step("\\ saves into preset 5", host.Frame(KeyCode.Backslash));
Step("] wraps to preset 1", host.Frame(KeyCode.RightBracket));
host.Frame(KeyCode.U);
Step("\\ asks before replacing preset 1", host.Frame(KeyCode.Backslash));
Step("\\ again replaces it", host.Frame(KeyCode.Backslash));
Step("Backspace clears the focus", host.Frame(KeyCode.Backspace));
// The mark goes straight into the set that the hammer command unions into every selection it
// makes.
HammerMark.MarkedPieces.Add(wall.GetComponent<WearNTear>());
Step("A hammer mark blocks transfers", host.Frame());
host.Hold.Add(KeyCode.LeftShift);
Step("Shift+Backspace clears the marks", host.Frame(KeyCode.Backspace));
host.Hold.Clear();
host.Frame(KeyCode.U);
host.Click();
Step("Click copies the shown pieces", host.Frame());
host.Frame(KeyCode.F7); host.Frame();
// Click puts LeftAlt in Input.Held only until the next Frame rebuilds Held from Hold, so the
// frames after it run with Alt released.
host.Click(alt: true);
Step("Left Alt + click opens a pickup review", host.Frame());
Step("Backspace cancels it", host.Frame(KeyCode.Backspace));
host.Frame();
host.Click(alt: true);
host.Frame();
// At a tenth of a second per frame, the frame at 145, these 80 and the one at 147 put unscaledTime
// 8.2 s past the click.
for (int n = 0; n < 80; n++) host.Frame();
Step("Waiting 8 seconds cancels it", host.Frame());
host.Click(alt: true);
host.Frame(); host.Frame();
Step("Y confirms the pickup", host.Frame(KeyCode.Y));
Step("F7 waits for the pieces to be placed", host.Frame(KeyCode.F7));
// The held pickup is single-use, so this click's AfterPlace clears the selection, which lets F7
// open the tool again.
host.Click();
Step("After placing, F7 opens the tool again", host.Frame(KeyCode.F7) + "\n" + host.Frame());
Step("F7 closes it", host.Frame(KeyCode.F7));
host.Quit();
