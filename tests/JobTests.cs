// One test a job, run through the real Plugin as the host example joins it.
using System.Linq;
using InfinityHammer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test builds a new Host, which resets the static state the stubs share; the assembly
/// attribute above stops tests from running at the same time on that shared state.
/// </summary>
public class JobTests
{
    // Three wood roofs, a thatch corner, a stone wall and pillar, and a pole; the tool is open and
    // aimed at the first roof.
    static Host Open(string extra = "", int limit = 400)
    {
        // Both entries are bound before Awake, so a later Bind under the same section and key
        // returns them with these values; the limit defaults to the same 400.
        var host = new Host(config => {
            config.Bind("General", "Extra families", "", "").Value = extra;
            config.Bind("General", "Piece limit", 400, "").Value = limit;
        });
        // The player's transform sits at the origin, so all seven pieces lie well inside the range
        // of 50 that the Host sets.
        var roof = host.Spawn("wood_roof", 0f, 0f);
        host.Spawn("wood_roof", 1f, 0f); host.Spawn("wood_roof", 2f, 0f);
        host.Spawn("wood_roof_45", 0f, 2f);
        host.Spawn("stone_wall", 4f, 0f); host.Spawn("stone_pillar", 5f, 0f);
        host.Spawn("woodiron_pole", 6f, 0f);
        host.Aim(roof);
        host.Frame(KeyCode.F7); host.Frame();
        return host;
    }

    /// <summary>
    /// Spawn names each GameObject after its prefab, and v skips destroyed views, so a picked-up
    /// prefab is not found.
    /// </summary>
    static ZNetView Find(string prefab) { return ZNetScene.instance.views.First(v => v && v.gameObject.name == prefab); }
    static int Alive(string prefab) { return ZNetScene.instance.views.Count(v => v && v.gameObject.name == prefab); }

    [Fact]
    public void F7OpensAndClosesThePanel()
    {
        var host = Open();
        Assert.Contains("SMART PIPETTE    /    SOLO", host.Frame());
        Assert.DoesNotContain("SMART PIPETTE", host.Frame(KeyCode.F7));
    }

    [Fact]
    public void USamplesTheTypeAndShiftUItsFamily()
    {
        var host = Open();
        // Three pieces share the aimed wood_roof type; Shift+U widens to the family, which the
        // assertion shows adds the one wood_roof_45.
        Assert.Contains("3 pcs", host.Frame(KeyCode.U));
        host.Hold.Add(KeyCode.LeftShift);
        string panel = host.Frame(KeyCode.U);
        Assert.Contains("GROUP", panel);
        Assert.Contains("3 wood roof    1 wood roof 45", panel);
    }

    [Fact]
    public void IEditsTheMixWithExtraFamiliesFromConfig()
    {
        var host = Open(extra: "stone_wall,stone_pillar");
        host.Aim(Find("stone_wall"));
        Assert.Contains("MIX\n1 pcs", host.Frame(KeyCode.I));
        host.Hold.Add(KeyCode.LeftControl);
        Assert.Contains("2 pcs", host.Frame(KeyCode.I));
        host.Hold.Add(KeyCode.LeftShift);
        Assert.Contains("0 pcs", host.Frame(KeyCode.I));
    }

    [Fact]
    public void OSwapsAndCtrlOMergesFocusIntoTheMix()
    {
        var host = Open();
        host.Frame(KeyCode.U);
        host.Aim(Find("stone_wall"));
        host.Frame(KeyCode.I);
        // Focus holds the 3 roofs from U and the mix holds the wall from I; O shows the focus, and
        // Ctrl+O merges the two, 3 + 1 = 4.
        Assert.Contains("SOLO\n3 pcs", host.Frame(KeyCode.O));
        host.Hold.Add(KeyCode.LeftControl);
        string panel = host.Frame(KeyCode.O);
        Assert.Contains("MIX\n4 pcs", panel);
        Assert.Contains("Added focus to mix.", panel);
    }

    [Fact]
    public void HPaintsShiftHErasesCtrlPAddsTheAreaAndPLeaves()
    {
        var host = Open();
        host.Frame(KeyCode.U);
        host.Aim(Find("woodiron_pole"));
        // Counts: the pole alone is 1, Ctrl+P adds the 3 roofs of the focus area for 4, Shift+H on
        // the still-aimed pole leaves 3, and P returns to the 3 roofs.
        Assert.Contains("PAINT\n1 pcs", host.Frame(KeyCode.H));
        host.Hold.Add(KeyCode.LeftControl);
        Assert.Contains("PAINT\n4 pcs", host.Frame(KeyCode.P));
        host.Hold.Clear(); host.Hold.Add(KeyCode.LeftShift);
        Assert.Contains("PAINT\n3 pcs", host.Frame(KeyCode.H));
        host.Hold.Clear();
        Assert.Contains("SOLO\n3 pcs", host.Frame(KeyCode.P));
    }

    [Fact]
    public void BackslashAsksBeforeReplacingAFilledPreset()
    {
        var host = Open();
        Assert.Contains("Loaded slot 1 into focus.", host.Frame(KeyCode.RightBracket));
        host.Frame(KeyCode.U);
        // Slot 1 is already filled when it loads, so the first save only asks and the second one
        // writes; [ then ] reloads it to show the 3 roofs.
        Assert.Contains("Press save again to replace slot 1.", host.Frame(KeyCode.Backslash));
        Assert.Contains("Saved filter to slot 1.", host.Frame(KeyCode.Backslash));
        host.Frame(KeyCode.LeftBracket);
        Assert.Contains("SOLO\n3 pcs", host.Frame(KeyCode.RightBracket));
    }

    [Fact]
    public void BackspaceClearsAndShiftBackspaceClearsHammerMarks()
    {
        var host = Open();
        host.Frame(KeyCode.U);
        Assert.Contains("Cleared solo.", host.Frame(KeyCode.Backspace));
        HammerMark.MarkedPieces.Add(Find("stone_wall").GetComponent<WearNTear>());
        Assert.Contains("Blocked by existing hammer marks", host.Frame());
        host.Hold.Add(KeyCode.LeftShift);
        // ClearMarked swaps in a new set, so Assert.Empty reads the current
        // HammerMark.MarkedPieces, not the set the wall was added to.
        Assert.Contains("Cleared Infinity Hammer marks.", host.Frame(KeyCode.Backspace));
        Assert.Empty(HammerMark.MarkedPieces);
    }

    [Fact]
    public void ClickCopiesTheShownPieces()
    {
        var host = Open();
        host.Frame(KeyCode.U);
        host.Click();
        Assert.Contains("Copied 3 pieces.", host.Frame());
        var held = Assert.IsType<ObjectSelection>(Selection.Get());
        Assert.Equal(3, held.Objects.Count);
        Assert.False(held.SingleUse);
        Assert.Equal(3, Alive("wood_roof"));
    }

    [Fact]
    public void AltClickReviewsAndYPicksUpOnce()
    {
        var host = Open();
        host.Frame(KeyCode.U);
        host.Click(alt: true);
        Assert.Contains("REVIEW PICKUP", host.Frame());
        host.Frame();
        Assert.Contains("Picked up 3 pieces.", host.Frame(KeyCode.Y));
        // After Y the held pieces are single-use and the originals are destroyed, so Alive counts
        // none, and F7 stays refused until they are placed.
        Assert.True(Assert.IsType<ObjectSelection>(Selection.Get()).SingleUse);
        Assert.Equal(0, Alive("wood_roof"));
        Assert.Contains("Finish placing the picked-up pieces first.", host.Frame(KeyCode.F7));
    }

    [Fact]
    public void PickupReviewEndsOnBackspaceTimeoutOrUnreleasedConfirm()
    {
        var host = Open();
        host.Frame(KeyCode.U);
        host.Click(alt: true); host.Frame();
        Assert.Contains("Pickup cancelled. Originals untouched.", host.Frame(KeyCode.Backspace));
        host.Frame(); host.Click(alt: true); host.Frame();
        // At 0.1 s a frame, the frame after the click, these 80 and the asserted one reach 8.2 s,
        // which is past eight seconds.
        for (int n = 0; n < 80; n++) host.Frame();
        Assert.Contains("Pickup cancelled. Originals untouched.", host.Frame());
        host.Frame(); host.Click(alt: true); host.Frame();
        // Holding Alt with Y is refused, so the pickup does not happen, no ObjectSelection is held
        // and all three roofs remain.
        host.Hold.Add(KeyCode.LeftAlt);
        Assert.Contains("Release Alt and the mouse before", host.Frame(KeyCode.Y));
        Assert.IsNotType<ObjectSelection>(Selection.Get());
        Assert.Equal(3, Alive("wood_roof"));
    }

    [Fact]
    public void PieceLimitFromConfigRefusesALargerCopy()
    {
        // A limit of 2 is below the 3 roofs that U shows, so the click is refused and nothing is
        // held.
        var host = Open(limit: 2);
        host.Frame(KeyCode.U);
        host.Click();
        Assert.Contains("Too many pieces.", host.Frame());
        Assert.IsNotType<ObjectSelection>(Selection.Get());
    }
}
