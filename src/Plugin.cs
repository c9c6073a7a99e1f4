/*
 * Runs a hammer-mode selection tool for build pieces. Each LateUpdate, Tick checks that the local
 * player can use it and applies key presses to the shared palette (focus, mix, paint hand,
 * presets). After any edit, or on a 0.085 second timer, it rebuilds the shown array of matching
 * pieces, and it highlights them every frame while OnGUI draws a scaled panel from the same
 * fields. A click from the brush tool is only queued: the next Tick copies the batch, or for a
 * pickup freezes it in a Review that needs a confirm key before its deadline. Hide is the common
 * reset for click state, highlights and timers, and notices pass from input handling to drawing
 * through note and noteUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using ServerDevcommands;
using InfinityHammer;

namespace SmartPipette
{
    /// <summary>
    /// DefaultExecutionOrder 31000 makes Unity run this component's LateUpdate after scripts with
    /// lower order values in the same frame.
    /// </summary>
    [BepInPlugin("local.smartpipette", "Smart Pipette", "1.0.0")]
    [BepInDependency("infinity_hammer", "1.98")]
    [BepInDependency("server_devcommands", "1.118")]
    [BepInDependency("world_edit_commands", "1.87")]
    [DefaultExecutionOrder(31000)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The panel uses Ink as its background. Its accent is Mint normally, Gold while painting
        /// and Warn during a pickup review; Warn also marks an over-limit count.
        /// </summary>
        static readonly Color Ink = new Color(0.042f, 0.065f, 0.078f, 0.94f);
        static readonly Color Gold = new Color(1f, 0.79f, 0.43f);
        static readonly Color Mint = new Color(0.43f, 0.91f, 0.80f);
        static readonly Color Muted = new Color(0.72f, 0.79f, 0.82f);
        static readonly Color Warn = new Color(1f, 0.54f, 0.35f);
        /// <summary>
        /// Keeps the result at max characters, ellipsis included; a 60-character text with max 53
        /// becomes its first 50 characters plus "...".
        /// </summary>
        static string Short(string s, int max) { return s.Length <= max ? s : s.Substring(0, max - 3) + "..."; }
        /// <summary>
        /// Names a set only when it matches a built-in family exactly. Otherwise it lists the IDs
        /// sorted, with underscores shown as spaces, so {"wood_pole","stone_wall"} reads "stone
        /// wall, wood pole".
        /// </summary>
        static string FamilyOrList(HashSet<string> ids) {
            if (ids.Count == 0) return "Empty";
            if (ids.SetEquals(Palette<PieceRef>.Shingles)) return "All shingles";
            if (ids.SetEquals(Palette<PieceRef>.Iron)) return "Wood iron beams + poles";
            if (ids.SetEquals(Palette<PieceRef>.Thatch)) return "All thatch";
            return string.Join(", ", ids.OrderBy(v => v).Select(v => v.Replace('_', ' ')));
        }
        /// <summary>
        /// Fills a solid rectangle by tinting the white texture, then puts GUI.color back to white
        /// for later draws.
        /// </summary>
        static void Box(float x, float y, float w, float h, Color color) {
            GUI.color = color; GUI.DrawTexture(new Rect(x, y, w, h), Texture2D.whiteTexture); GUI.color = Color.white;
        }
        /// <summary>
        /// Every call rewrites the one shared label style, so it only works after OnGUI has created
        /// that style.
        /// </summary>
        void Line(int y, string message, Color color, int size = 14, bool bold = false,
            int x = 16, int width = 410)
        {
            label.fontSize = size;
            label.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            label.normal.textColor = color;
            GUI.Label(new Rect(x, y, width, 23f), message, label);
        }

        void OnGUI() {
            // Draws only on Repaint. A notice keeps a compact panel on screen after Hide, so
            // messages such as "Copied ..." stay readable once the tool closes.
            if (Event.current.type != EventType.Repaint || (!visible && Now >= noteUntil)) return;
            if (label == null) {
                label = new GUIStyle(GUI.skin.label) { richText = false, wordWrap = false,
                    clipping = TextClipping.Clip, alignment = TextAnchor.MiddleLeft,
                    padding = new RectOffset(0, 0, 0, 0) };
            }
            var old = GUI.color; var matrix = GUI.matrix; int depth = GUI.depth;
            // Scales from 1080 lines, clamps, then shrinks to fit the screen. At 1280x720 with
            // zoom 1, 0.667 is clamped to 0.76, and min(0.76, 2.61, 1.71) keeps 0.76.
            float scale = Mathf.Clamp(Screen.height / 1080f * zoom.Value, 0.76f, 1.8f);
            scale = Mathf.Min(scale, Screen.width / 490f, Screen.height / 420f);
            bool expand = visible && (review != null || Input.GetKey(KeyCode.LeftAlt));
            var rows = expand ? shown.GroupBy(p => p.Name).OrderByDescending(g => g.Count()).ToArray() : null;
            // Counts the 20-unit rows that fit below 312 units of panel, at least 1 and at most
            // 14. At 1080p and scale 1, (1080-312)/20 = 38, which is capped at 14.
            int rowsFit = Math.Max(1, Math.Min(14, (int)((Screen.height / scale - 312f) / 20f)));
            // A visible panel is 252 units tall, plus a 15-unit header and 20 units per listed
            // type when expanded; 5 types give 367. A notice-only panel is 58.
            float height = visible ? 252 + ((expand && rows.Length > 0) ? (15 + 20 * Math.Min(rows.Length, rowsFit)) : 0) : 58;
            GUI.depth = -30;
            // Sits 24 scaled units from the left, with 46% of the free vertical space above it.
            GUI.matrix = Matrix4x4.TRS(new Vector3(24f * scale, (Screen.height - height * scale) * 0.46f, 0f),
                Quaternion.identity, new Vector3(scale, scale, 1f));
            // The finally restores GUI matrix, color and depth even on the early returns below.
            try {
                Color accent = review != null ? Warn : palette.Painting ? Gold : Mint;
                Box(0, 0, 438, height, Ink); Box(0, 0, 3, height, accent);
                if (!visible) { Status(6); return; }
                Line(9, "SMART PIPETTE    /    " + (review != null ? "REVIEW PICKUP" : palette.Mode),
                    accent, 15, true);
                Line(9, shown.Length + " pcs", shown.Length > Limit ? Warn : Color.white, 16, true, 346, 89);
                string focus = palette.Painting ? "Individual pieces  /  area ignored" : FamilyOrList(palette.Active) + "  (" + palette.Active.Count + ")";
                Line(34, Short(focus, 53), Color.white, 15, true);
                var top = shown.GroupBy(p => p.Name).OrderByDescending(g => g.Count()).ToArray();
                string summary = string.Join("    ", top.Take(3).Select(
                    g => g.Count() + " " + g.Key.Replace('_', ' ')));
                if (top.Length > 3) summary += "  +" + (top.Length - 3) + " types";
                Line(55, top.Length > 0 ? Short(summary, 58) : "No matches", Muted, 13);
                Box(16, 84, 405, 1, new Color(0.25f, 0.32f, 0.34f));
                if (expand && rows.Length > 0) {
                    Box(16, 242, 405, 1, Muted);
                    for (int n = 0; n < Math.Min(rowsFit, rows.Length); n++) {
                        int y = 250 + 20 * n;
                        // The last fitting row becomes an overflow line. With 14 rows and 20
                        // types, rows 0-12 list types and row 13 reads "+ 7 more types".
                        if (n == rowsFit - 1 && rows.Length > rowsFit) {
                            Line(y, "+ " + (rows.Length - n) + " more types. Narrow the set to inspect.", Gold, 13);
                        } else {
                            Line(y, Short(rows[n].Key, 46), Muted, 13);
                            Line(y, rows[n].Count().ToString(), accent, 14, true, 375, 53);
                        }
                    }
                }
                if (review != null) {
                    // Shows the remaining review time rounded up to whole seconds, never below 0.
                    Line(94, "Frozen set    /    " + Math.Max(
                        0d, Math.Ceiling(review.Until - Now)) + "s", Warn, 16, true);
                    Line(120, "Pickup removes the originals immediately.", Color.white, 15, true);
                    Line(143, "Check supports before lifting a roof or beam.", Muted);
                    Line(176, "Release Left Alt and the mouse, then press " +
                        confirm.Value + ".", Gold, 14, true);
                    Line(207, clear.Value + " cancels. Waiting also cancels.", Muted);
                    // Returning here hides the normal key help while a review is open.
                    return;
                }
                Line(89, "Aim    " + (aimed == null ? "-" : Short(aimed.Name, 45)),
                    Gold);
                Line(112, sample.Value + "  Solo     Shift+" + sample.Value + "  Family     " +
                    mix.Value + "  Add     Shift+" + mix.Value + "  Remove", Color.white);
                Line(134, swap.Value + "  Swap     " + brush.Value + "  Paint     Shift+" + brush.Value +
                    "  Erase     Ctrl+" + paint.Value + "  Add area", Color.white);
                // Default bracket keys are shown compactly as "[ ]".
                string preset = previous.Value == KeyCode.LeftBracket &&
                    next.Value == KeyCode.RightBracket ? "[ ]" : previous.Value + " " + next.Value;
                Line(156, preset + "  Preset " + (slot < 0 ? "-" : (slot + 1).ToString()) +
                    " / 5     " + store.Value + "  Save     " + clear.Value + "  Clear", Muted, 13);
                // Matches CheckReview, which cancels any pickup while hammer marks exist.
                if (HammerMark.MarkedPieces.Count > 0) {
                    Line(187, "Blocked by existing hammer marks", Warn, 14, true);
                    Line(209, "Shift+" + clear.Value + " clears those marks.", Gold);
                } else if (Now < noteUntil) { Status(185); }
                else {
                    Line(185, "Click  Copy       Left Alt + click  Review pickup", accent, 15, true);
                    Line(208, palette.Painting ? paint.Value + "  Return to area    /    Hold " + brush.Value
                        + " and sweep to paint" : "Focus " + palette.Focus.Count + "     Mix " +
                        palette.Mix.Count + "     Paint " + palette.Hand.Count + "     /     " +
                        opener.Value + "  Exit", Muted, 13);
                }
            } finally { GUI.matrix = matrix; GUI.color = old; GUI.depth = depth; }
        }

        /// <summary>
        /// Splits a notice of up to 100 characters over two lines. It breaks at the last space at
        /// or before index 50, or cuts hard at 51 when there is no space.
        /// </summary>
        void Status(int y) {
            string text = Short(note.Replace('\n', ' '), 100);
            int split = text.Length > 51 ? text.LastIndexOf(' ', 50) : -1;
            if (split < 0) split = Math.Min(51, text.Length);
            Line(y, text.Substring(0, split), Gold, 14, true);
            Line(y + 20, text.Substring(split).TrimStart(), Gold, 14, true);
        }

        /// <summary>
        /// Palette state outlives Toggle and is only reset through EndWorld when the local player
        /// changes.
        /// </summary>
        readonly Palette<PieceRef> palette = new Palette<PieceRef>();
        /// <summary>
        /// Five preset entries, each a comma-separated list of IDs.
        /// </summary>
        readonly ConfigEntry<string>[] slots = new ConfigEntry<string>[5];
        ConfigEntry<int> cap;
        ConfigEntry<float> zoom;
        ConfigEntry<KeyCode> opener, sample, mix, swap, brush, paint, confirm;
        ConfigEntry<KeyCode> previous, next, store, clear;
        GUIStyle label;
        /// <summary>
        /// -1 means no preset has been chosen yet, and the panel shows "-".
        /// </summary>
        int slot = -1;
        /// <summary>
        /// A pending overwrite confirmation for SaveSlot, cleared by ResetClick and by any
        /// selection edit.
        /// </summary>
        float overwriteUntil;
        string overwriteValue;
        Player owner;
        Scanner scanner;
        BrushTool tool;
        PieceRef aimed;
        /// <summary>
        /// Show always replaces this array rather than changing it, so an array taken from it stays
        /// fixed.
        /// </summary>
        PieceRef[] shown = Array.Empty<PieceRef>();
        /// <summary>
        /// The shown set at the moment of a click, handled on the next Tick; queueMove records
        /// whether it was a pickup.
        /// </summary>
        PieceRef[] queued;
        bool visible, queueMove;
        Review<PieceRef> review;
        /// <summary>
        /// aimAt and scanAt throttle aiming and scanning. sampledFrame and drawTime record the last
        /// full Tick for QueueClick, and lastError limits warnings to one per 2 seconds.
        /// </summary>
        float scanAt, aimAt, noteUntil, drawTime, lastError;
        string note = string.Empty;
        int sampledFrame = -100;

        /// <summary>
        /// Clamps the configured cap to 1..3000, so 0 gives 1 and 5000 gives 3000.
        /// </summary>
        int Limit { get { return Math.Max(1, Math.Min(3000, cap.Value)); } }
        static float Now { get { return Time.unscaledTime; } }
        static bool Shift { get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); } }
        static bool Ctrl { get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); } }
        /// <summary>
        /// True only when Left Alt and the left mouse button are both released; a review confirm
        /// needs this.
        /// </summary>
        static bool Up { get { return !Input.GetKey(KeyCode.LeftAlt) && !Input.GetMouseButton(0); } }
        static bool Down(ConfigEntry<KeyCode> key) { return Input.GetKeyDown(key.Value); }

        void Awake() {
            opener = Key("Toggle tool", KeyCode.F7);
            sample = Key("Sample type", KeyCode.U);
            mix = Key("Edit mix", KeyCode.I);
            swap = Key("Swap focus and mix", KeyCode.O);
            brush = Key("Paint pieces", KeyCode.H);
            paint = Key("Toggle paint", KeyCode.P);
            confirm = Key("Confirm pickup", KeyCode.Y);
            previous = Key("Previous preset", KeyCode.LeftBracket);
            next = Key("Next preset", KeyCode.RightBracket);
            store = Key("Save preset", KeyCode.Backslash);
            clear = Key("Clear current selection", KeyCode.Backspace);
            cap = Config.Bind("General", "Piece limit", 400, "Maximum per operation, from 1 to 3000.");
            zoom = Config.Bind("General", "Panel scale", 1f, "Multiplier for the in-game panel, from 0.7 to 1.5.");
            // Slot 1 starts as the shingle family, slot 2 as the iron family, and the rest start
            // empty.
            for (int n = 0; n < slots.Length; n++) {
                string starter = n == 0 ? string.Join(",", Palette<PieceRef>.Shingles) :
                    n == 1 ? string.Join(",", Palette<PieceRef>.Iron) : string.Empty;
                slots[n] = Config.Bind("Presets", "Slot " + (n + 1), starter, "Exact comma-separated prefab IDs. Saved in-game with the save key.");
            }
            string extraFamilies = Config.Bind("General", "Extra families", string.Empty,
                "Use comma-separated IDs per family. Separate families with |. Custom families take precedence.").Value;
            // Reversing before inserting at the front keeps the configured order ahead of the
            // built-ins, so "a,b|c,d" gives [a,b], [c,d], then the defaults. Entries with fewer
            // than two IDs are skipped.
            foreach (string family in extraFamilies.Split('|').Reverse()) {
                string[] values = Palette<PieceRef>.ParseList(family);
                if (values.Length > 1) palette.Families.Insert(0, values);
            }
            Logger.LogInfo("Smart Pipette ready. Equip the hammer and press " + opener.Value + ".");
        }
        ConfigEntry<KeyCode> Key(string label, KeyCode key) {
            return Config.Bind("Controls", label, key, "Main key. Restart after changing bindings.");
        }

        /// <summary>
        /// Replaces any current notice; the duration counts unscaled seconds.
        /// </summary>
        void Notice(string message, float duration = 3f) {
            note = message; noteUntil = Now + duration;
        }

        void ResetClick() { review = null; queued = null; overwriteValue = null; }

        /// <summary>
        /// Zeroed timers make the next Tick aim and scan at once, and sampledFrame -100 makes
        /// QueueClick refuse clicks until a fresh Tick.
        /// </summary>
        void Hide() {
            visible = false;
            ResetClick();
            Show(Array.Empty<PieceRef>());
            aimed = null; aimAt = scanAt = 0f; sampledFrame = -100;
        }

        /// <summary>
        /// Clears the highlight only on pieces leaving the set that carry no hammer mark, so marked
        /// pieces keep their highlight.
        /// </summary>
        void Show(PieceRef[] pieces) {
            var next = new HashSet<PieceRef>(pieces);
            foreach (var piece in shown) {
                if (!next.Contains(piece) && piece.Wear && !HammerMark.MarkedPieces.Contains(piece.Wear))
                    piece.Wear.ResetHighlight();
            }
            shown = pieces;
        }

        /// <summary>
        /// Any open menu, console, text input or piece picker, death, or a missing hammer disables
        /// the tool.
        /// </summary>
        bool CanUse(Player player) {
            return Application.isFocused && player && ZNetScene.instance && player.InPlaceMode() &&
                player.TakeInput() && !player.IsDead() && !Hud.IsPieceSelectionVisible() &&
                !Console.IsVisible() && !TextInput.IsVisible() && !InventoryGui.IsVisible() &&
                !Menu.IsVisible() && Hammer.HasHammer(player);
        }

        /// <summary>
        /// Pressing the toggle while the brush tool is selected closes it and returns to repair.
        /// Otherwise it refuses while picked-up pieces wait to be placed or while tools or
        /// permission are off, and if all checks pass it builds a new scanner and tool.
        /// </summary>
        void Toggle() {
            if (Selection.Get() is BrushTool) {
                Hide(); Selection.Clear(); Hammer.SelectRepair(); owner.SetupPlacementGhost();
                tool = null; noteUntil = 0f;
                return;
            }
            if (Selection.Get().SingleUse) {
                Notice("Finish placing the picked-up pieces first."); return;
            }
            if (!Configuration.Enabled || !Configuration.ToolsEnabled || !PermissionApi.IsCommandAllowed("hammer")) {
                Notice("Enable Infinity Hammer, tools and hammer permissions."); return;
            }
            Hide();
            scanner = new Scanner();
            tool = new BrushTool(QueueClick);
            Hammer.SelectRepair();
            Selection.CreateGhost(tool);
            Hammer.SelectEmpty();
            noteUntil = 0f;
        }

        /// <summary>
        /// The brush tool calls this on click. The click is kept only if the panel is visible,
        /// nothing is pending, the tool is still selected, and the last Tick ran within 2 frames
        /// and 0.4 seconds, so it acts on the set the user just saw.
        /// </summary>
        void QueueClick(bool move) {
            if (!visible || queued != null || review != null || !ReferenceEquals(
                Selection.Get(), tool) || Time.frameCount - sampledFrame > 2 || Now - drawTime > 0.4f)
                return;
            queued = shown; queueMove = move;
        }

        /// <summary>
        /// Checks run in order: empty batch, over the limit, then any piece the scanner no longer
        /// allows, each ending with a notice.
        /// </summary>
        void CopyOrReview() {
            var batch = queued;
            queued = null;
            if (batch.Length == 0) { Notice("Nothing selected. Aim at a piece and tap " + sample.Value + "."); return; }
            if (batch.Length > Limit) { Notice("Too many pieces. Shrink the selection or change the limit."); return; }
            if (!batch.All(scanner.Allowed)) { Notice("Selection changed. Preview again."); return; }
            Native.Check(queueMove);
            if (queueMove) {
                // Pickup stops if any piece has a Container component.
                if (batch.Any(p => p.View.GetComponent<Container>())) {
                    Notice("Storage in selection. Remove containers before pickup."); return;
                }
                // The review freezes the batch, and Show keeps exactly those pieces highlighted.
                review = new Review<PieceRef>(batch, Now);
                Show(batch);
                noteUntil = 0f;
            }
            else Finish(batch, false);
        }

        /// <summary>
        /// Picked-up pieces leave the paint hand, and a null tool makes Tick ignore input until the
        /// tool is opened again.
        /// </summary>
        void Finish(PieceRef[] batch, bool move) {
            Native.Transfer(batch, move, Limit);
            if (move) palette.Hand.ExceptWith(batch);
            Hide();
            tool = null;
            Notice((move ? "Picked up " : "Copied ") + batch.Length + " pieces. Click to place.", 2.5f);
        }

        /// <summary>
        /// Cancels on clear, Escape, right click, timeout, a piece that is no longer allowed, or
        /// existing hammer marks.
        /// </summary>
        void CheckReview() {
            if (Down(clear) || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1) ||
                Now >= review.Until || !shown.All(scanner.Allowed) ||
                HammerMark.MarkedPieces.Count > 0) {
                ResetClick(); scanAt = 0f;
                Notice("Pickup cancelled. Originals untouched."); return;
            }
            if (Down(confirm)) {
                // The review is cleared before Confirm, so a failed confirm also ends it. Confirm
                // receives the current release state and the scanner check, and the other frames
                // report release through ObserveRelease.
                var candidate = review; ResetClick(); scanAt = 0f;
                if (candidate.Confirm(Now, Up, scanner.Allowed)) Finish(candidate.Read(), true);
                else Notice("Pickup cancelled. Release Alt and the mouse before confirming.");
            }
            else review.ObserveRelease(Up);
        }

        /// <summary>
        /// An exception drops pending clicks and forces a rescan, and its message is shown as a
        /// notice for 4 seconds.
        /// </summary>
        void LateUpdate() {
            try { Tick(); }
            catch (Exception error) {
                ResetClick(); scanAt = 0f; sampledFrame = -100;
                if (Now >= lastError) { Logger.LogWarning(error); lastError = Now + 2f; }
                Notice(error.Message, 4f);
            }
        }

        void Tick() {
            var player = Player.m_localPlayer;
            // A new local player resets the panel, the palette's world state and the tool.
            if (!ReferenceEquals(owner, player)) {
                Hide(); palette.EndWorld(); owner = player; tool = null; scanner = null;
            }
            // && binds first, so this returns when there is no player, or when the tool is closed
            // and the toggle key is not pressed.
            if (!player || !Down(opener) && tool == null) return;
            if (!CanUse(player)) {
                if (visible || queued != null || review != null) Hide();
                return;
            }
            if (Down(opener)) { Toggle(); return; }
            if (tool == null || !ReferenceEquals(Selection.Get(), tool) ||
                !Configuration.Enabled || !Configuration.ToolsEnabled) {
                if (visible) Hide();
                return;
            }
            visible = true;
            if (queued != null) { CopyOrReview(); return; }
            // While reviewing, only the confirm and cancel checks run, and highlighting continues
            // only while the review remains.
            if (review != null) { CheckReview(); if (review != null) Illuminate(); return; }
            bool intent = Down(sample) || Down(mix) || Input.GetKey(brush.Value);
            // Aiming runs every 0.085 seconds, or at once when a sample, mix or brush key acts, so
            // edits use the current aim.
            if (Now >= aimAt || intent) { aimed = scanner.Aim(); aimAt = Now + 0.085f; }
            bool changed = EditSelection();
            if (changed || Now >= scanAt) {
                sampledFrame = -100;
                if (palette.Painting) {
                    // In paint mode, pieces that are no longer live are dropped before showing.
                    int removed = palette.Hand.RemoveWhere(p => !p.Live());
                    if (removed > 0) Notice("Removed " + removed + " changed or unloaded pieces from paint.", 3f);
                    Show(palette.Hand.ToArray());
                }
                else Show(scanner.Scan(palette.Active));
                scanAt = Now + 0.085f;
            }
            Illuminate();
            sampledFrame = Time.frameCount;
            drawTime = Now;
        }

        void Illuminate() {
            foreach (var piece in shown) if (piece.Wear) piece.Wear.Highlight();
        }

        /// <summary>
        /// Returns true when the selection may have changed, which forces an immediate rescan.
        /// Saving, refused edits and frames without input return false.
        /// </summary>
        bool EditSelection() {
            if (Down(clear)) {
                if (Shift) {
                    foreach (var piece in HammerMark.MarkedPieces) if (piece) piece.ResetHighlight();
                    HammerMark.ClearMarked(); Notice("Cleared Infinity Hammer marks.", 3f);
                }
                else { palette.Clear(); Notice("Cleared " + palette.Mode.ToLowerInvariant() + ".", 3f); }
            } else if (Down(previous) || Down(next)) {
                int step = Down(next) ? 1 : -1;
                // The first press picks slot 1 going forward or slot 5 going back, then wraps, so
                // slot index 4 plus 1 becomes 0. Ctrl only targets a slot for saving.
                slot = slot < 0 ? (step > 0 ? 0 : slots.Length - 1) :
                    (slot + step + slots.Length) % slots.Length;
                var values = Palette<PieceRef>.ParseList(slots[slot].Value);
                if (Ctrl) Notice("Slot " + (slot + 1) + " targeted. Current selection unchanged.", 3f);
                else if (values.Length == 0) Notice("Empty or invalid slot. Current selection unchanged.", 3f);
                else { palette.Load(values); Notice("Loaded slot " + (slot + 1) + " into focus.", 3f); }
            } else {
                if (Down(store)) { SaveSlot(); return false; }
                if (Down(swap)) {
                    if (!Ctrl) palette.Swap();
                    else if (palette.Focus.Count == 0) Notice("First sample a type or load a preset.", 3f);
                    else {
                        palette.MergeFocus(Shift);
                        Notice(Shift ? "Subtracted focus from mix." : "Added focus to mix.", 3f);
                    }
                } else if (Down(paint)) {
                    if (Ctrl) {
                        // Ctrl+paint copies the current area's matches into the paint hand,
                        // refused when the area is empty or over the limit.
                        var zone = scanner.Scan(palette.Active);
                        if (zone.Length == 0 || zone.Length > Limit) { Notice("Check area and count before painting."); return false; }
                        palette.Capture(zone, Shift); Notice(Shift ? "Subtracted area from paint." : "Added area to paint.", 3f);
                    } else palette.TogglePaint();
                } else if (Down(sample) || Down(mix) || Input.GetKey(brush.Value)) {
                    if (aimed == null) { Notice("Aim at a build piece within hammer reach.", 0.6f); return false; }
                    if (Down(sample)) {
                        palette.Sample(aimed.Name, Shift);
                        if (Shift && palette.Focus.Count == 1) Notice("No family defined. Using exact type.", 3f);
                    } else if (Down(mix)) palette.Edit(aimed.Name, Ctrl, Shift);
                    else {
                        // While sweeping, a piece already in the wanted state is skipped with no
                        // rescan: already painted when adding, or absent when erasing.
                        if (palette.Painting && palette.Hand.Contains(aimed) != Shift) return false;
                        palette.Brush(aimed, Shift);
                    }
                } else return false;
            }
            // Any real edit cancels a pending preset overwrite.
            overwriteValue = null;
            return true;
        }

        void SaveSlot() {
            if (palette.Painting || palette.Active.Count == 0) {
                Notice("Only nonempty type filters can be saved."); return;
            }
            // Saving with no preset chosen uses slot 3.
            if (slot < 0) slot = 2;
            string value = string.Join(",", palette.Active.OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
            // Replacing a different, nonempty slot needs a second save of the same value within 3
            // seconds.
            if (slots[slot].Value != string.Empty && slots[slot].Value != value &&
                (Now > overwriteUntil || overwriteValue != value)) {
                overwriteUntil = Now + 3f;
                overwriteValue = value;
                Notice("Press save again to replace slot " + (slot + 1) + ".", 3f); return;
            }
            slots[slot].Value = value; Config.Save();
            overwriteValue = null;
            Notice("Saved filter to slot " + (slot + 1) + ".", 3f);
        }

        void OnDestroy() { if (visible) Hide(); }
    }
}
