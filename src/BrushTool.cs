/*
 * Turns the hammer tool framework into a click source: when the tool's placeholder marker is
 * placed, it is removed and a callback learns whether Left Alt was held.
 */
using InfinityHammer;
using System;
using UnityEngine;

namespace SmartPipette
{
    internal sealed class BrushTool : ToolSelection
    {
        private readonly Action<bool> click;

        internal BrushTool(Action<bool> onClick) : base(new Tool(new ToolData
        {
            name = "Smart Pipette",
            icon = "hammer",
            highlight = "false",
            description = "Copy matching pieces. Left Alt + click reviews a pickup.",
            command = "smartpipette_preview from=<x>,<z>,<y> circle=<r>-<r2> rect=<w>-<w2>,<d> angle=<a> height=<h>"
        }))
        {
            click = onClick;
        }

        public override void AfterPlace(GameObject marker)
        {
            // A null marker or any object carrying a ZNetView is left alone and no click is
            // reported; only a bare, non-networked marker counts as a click.
            if (!marker || marker.GetComponent<ZNetView>())
            {
                return;
            }

            // The marker is destroyed before the callback runs, and the callback receives the Left
            // Alt state as its argument.
            UnityEngine.Object.Destroy(marker);
            click(UnityEngine.Input.GetKey(KeyCode.LeftAlt));
        }
    }
}
