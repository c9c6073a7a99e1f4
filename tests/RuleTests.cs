// The rules the jobs rest on: safe ids and anchors, the palette's sets and modes, and the review.
using System;
using SmartPipette;
using Xunit;

public class RuleTests
{
    [Fact]
    public void SafeAcceptsOnlyPlainIdsUpTo128Characters()
    {
        // An id made of letters, digits, underscore, dot and hyphen passes.
        Assert.True(Protocol.Safe("wood_roof.v2-a"));
        Assert.True(Protocol.Safe(new string('a', 128)));
        // The limit is inclusive: 128 characters pass and 129 fail.
        Assert.False(Protocol.Safe(new string('a', 129)));
        Assert.False(Protocol.Safe(null));
        // A leading hyphen is refused even though hyphens are allowed later in the id.
        Assert.False(Protocol.Safe("-wood"));
        Assert.False(Protocol.Safe("wood roof"));
    }

    [Fact]
    public void AnchorWritesXZThenLoweredYAndRefusesBadInput()
    {
        // Arguments arrive as x, y, z but the text writes x=10, z=5, then y. With the flag true,
        // y=2 is lowered by 0.025 to 1.975, the same amount as the circle.
        Assert.Equal("hammer pick include=wood_roof from=10,5,1.975 circle=0.025 height=0.05",
            Protocol.Anchor("wood_roof", 10f, 2f, 5f, true));
        Assert.Throws<ArgumentException>(() => Protocol.Anchor("wood_roof", float.NaN, 0f, 0f, false));
        // An id holding a space and a second key=value pair is refused, not written into the
        // command.
        Assert.Throws<ArgumentException>(() => Protocol.Anchor("a include=b", 0f, 0f, 0f, false));
    }

    [Fact]
    public void ExactNeedsAnAnchorResultAndTheWholeSet()
    {
        Assert.True(Protocol.Exact(new[] { 1, 2 }, new[] { 1 }, new[] { 2 }));
        // Each false case breaks one condition: here the second list is empty.
        Assert.False(Protocol.Exact(new[] { 1 }, new int[0], new[] { 1 }));
        // Here the first list is empty.
        Assert.False(Protocol.Exact(new int[0], new[] { 1 }, new int[0]));
        // Here the second list holds 3, which the first list lacks, and the third is empty.
        Assert.False(Protocol.Exact(new[] { 1 }, new[] { 1, 3 }, new int[0]));
    }

    [Fact]
    public void GroupFindsTheFamilyIgnoringCase()
    {
        var palette = new Palette<int>();
        // Matching ignores case, so an upper-case id with a suffix still finds the Thatch family.
        Assert.Equal(Palette<int>.Thatch, palette.Group("WOOD_ROOF_45"));
        // An id in no family comes back as a one-element group of itself.
        Assert.Equal(new[] { "stone_wall" }, palette.Group("stone_wall"));
    }

    [Fact]
    public void BadIdsLeaveFocusAndModesUntouched()
    {
        var palette = new Palette<int>();
        palette.Sample("wood_roof", false);
        palette.Edit("stone_wall", false, false);
        // One bad id in the list is expected to make the whole load change nothing.
        palette.Load(new[] { "stone_wall", "b!" });
        palette.Sample("b!", true);
        Assert.Equal(new[] { "wood_roof" }, palette.Focus);
        // MIX here comes from the earlier Edit, not from the rejected calls.
        Assert.Equal("MIX", palette.Mode);
    }

    [Fact]
    public void ModesSwitchWithEditsAndPaintComesFirst()
    {
        var palette = new Palette<int>();
        palette.Sample("wood_roof", true);
        Assert.Equal("GROUP", palette.Mode);
        palette.Edit("wood_roof", false, false);
        palette.Edit("wood_roof_45", true, true);
        // The two edits leave Mix empty, yet the mode stays MIX.
        Assert.Empty(palette.Mix);
        Assert.Equal("MIX", palette.Mode);
        // A brush sets PAINT regardless of the mix state.
        palette.Brush(7, false);
        Assert.Equal("PAINT", palette.Mode);
        // Swapping out of PAINT lands on GROUP.
        palette.Swap();
        Assert.Equal("GROUP", palette.Mode);
    }

    [Fact]
    public void ClearEmptiesTheSetInUseAndEndWorldOnlyTheHand()
    {
        var palette = new Palette<int>();
        palette.Sample("wood_roof", false);
        palette.MergeFocus(false);
        palette.Capture(new[] { 1, 2 }, false);
        palette.Clear();
        Assert.Empty(palette.Hand);
        palette.Capture(new[] { 3 }, false);
        // Toggling paint moves Clear onto Mix instead of Hand.
        palette.TogglePaint();
        palette.Clear();
        Assert.Empty(palette.Mix);
        palette.EndWorld();
        Assert.Empty(palette.Hand);
        // EndWorld keeps the sampled focus.
        Assert.Single(palette.Focus);
    }

    [Fact]
    public void ParseListTrimsDeduplicatesAndRejectsTheWholeListOnOneBadId()
    {
        // " A " is dropped as a case-insensitive duplicate of "a".
        Assert.Equal(new[] { "a", "b" }, Palette<int>.ParseList(" a, A ,b"));
        Assert.Empty(Palette<int>.ParseList("a, b!"));
        Assert.Empty(Palette<int>.ParseList("  "));
    }

    [Fact]
    public void ReviewConfirmsOnceAfterReleaseBeforeTheDeadline()
    {
        // A review with no items is refused outright.
        Assert.Throws<ArgumentException>(() => new Review<int>(new int[0], 0f));
        var unreleased = new Review<int>(new[] { 1 }, 0f);
        Assert.False(unreleased.Confirm(1f, true, i => true));
        unreleased.ObserveRelease(true);
        // A Confirm made before the release leaves this review unable to succeed later.
        Assert.False(unreleased.Confirm(1f, true, i => true));

        var late = new Review<int>(new[] { 1 }, 0f);
        late.ObserveRelease(true);
        // Started at 0, the deadline falls between 7.9 and 8.
        Assert.False(late.Confirm(8f, true, i => true));

        var invalid = new Review<int>(new[] { 1, 2 }, 0f);
        invalid.ObserveRelease(true);
        // One item failing the check fails the whole review.
        Assert.False(invalid.Confirm(1f, true, i => i == 1));

        var good = new Review<int>(new[] { 1 }, 0f);
        good.ObserveRelease(true);
        Assert.True(good.Confirm(7.9f, true, i => true));
        // A review confirms only once.
        Assert.False(good.Confirm(7.9f, true, i => true));
    }
}
