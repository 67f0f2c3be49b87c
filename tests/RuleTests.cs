/*
 * Tests the plug-in's rules without a host: reading and writing settings codes, clamping values
 * into range, the preview session's begin, commit and cancel, and the curve that moves shadows and
 * highlights.
 */
using System.Linq;
using Xunit;

namespace Lumaheim.Tests;

public sealed class RuleTests
{
    [Fact]
    public void TryDecodeRefusesWhatIsNotAValidCode()
    {
        // Refused codes include null, a valid code with 520 trailing spaces, the unknown prefix
        // LUMA3, LUMA2 with 13 fields instead of 14, a non-number, NaN, 3 in the first field and
        // 1.5 in the seventh.
        foreach (var code in new[] { null, SettingsCode.Encode(VideoValues.Default) + new string(' ', 520), "LUMA3:1;0;1;1;0;0;0;50;0.05;1;0;0;0;0",
            "LUMA2:1;0;1;1;0;0;0;50;0.05;1;0;0;0", "LUMA2:1;0;1;1;0;0;0;50;0.05;1;0;0;0;x", "LUMA2:NaN;0;1;1;0;0;0;50;0.05;1;0;0;0;0",
            "LUMA2:3;0;1;1;0;0;0;50;0.05;1;0;0;0;0", "LUMA2:1;0;1;1;0;0;1.5;50;0.05;1;0;0;0;0" })
        {
            Assert.False(SettingsCode.TryDecode(code, out var values), code);
            // A refused code still sets the out value to the defaults.
            Assert.Equal(VideoValues.Default, values);
        }
    }

    [Fact]
    public void TryDecodeReadsCurrentAndLegacyCodes()
    {
        var values = VideoValues.Default; values.Gamma = 1.5f; values.HighlightDetail = -20f; values.DofMode = 2;
        // A few spaces around a valid code are accepted.
        Assert.True(SettingsCode.TryDecode("  " + SettingsCode.Encode(values) + " ", out var decoded));
        Assert.Equal(values, decoded);
        // A 12-field LUMA1 code decodes with both detail values at 0.
        Assert.True(SettingsCode.TryDecode("LUMA1:1.2;0;1;1;0;0;1;50;0.05;1;0;0", out var legacy));
        Assert.Equal((1.2f, 1, 0f, 0f), (legacy.Gamma, legacy.DofMode, legacy.ShadowDetail, legacy.HighlightDetail));
    }

    [Fact]
    public void SanitizeClampsIntoRangeAndReplacesNaNWithTheDefault()
    {
        var values = VideoValues.Default; values.Gamma = 9f; values.Exposure = float.NaN; values.FocusDistance = float.PositiveInfinity; values.Quality = -3;
        var sane = values.Sanitize();
        // Gamma 9 clamps to 2.5, NaN exposure becomes 0, infinite focus distance becomes the
        // default 50 and quality −3 becomes 0.
        Assert.Equal((2.5f, 0f, 50f, 0), (sane.Gamma, sane.Exposure, sane.FocusDistance, sane.Quality));
    }

    [Fact]
    public void TheSessionPreviewsOnlyWhileOpenAndCommitsOrCancels()
    {
        var saved = VideoValues.Default; saved.Gamma = 1.2f;
        var other = VideoValues.Default; other.Gamma = 2f;
        var session = new VideoSession(saved);
        // A preview before Begin is ignored.
        session.Preview(other);
        Assert.Equal(1.2f, session.Current.Gamma);
        session.Begin(); session.Preview(other); session.Cancel();
        Assert.Equal((1.2f, false), (session.Current.Gamma, session.IsOpen));
        session.Begin(); session.Preview(other); session.Commit();
        Assert.Equal((2f, 2f, false), (session.Saved.Gamma, session.Current.Gamma, session.IsOpen));
    }

    [Fact]
    public void AdjustDetailMovesShadowsAndHighlightsOnTheirOwnHalf()
    {
        // Shadow detail 50 at 0.25 gives 0.25 + 0.9 × 0.5 × 0.25 × 0.25 = 0.278125. Highlight
        // detail at 0.75 mirrors this downward.
        Assert.Equal(0.25f + 0.9f * 0.5f * 0.25f * 0.25f, Grading.AdjustDetail(0.25f, 50f, 100f), 5);
        Assert.Equal(0.75f - 0.9f * 0.5f * 0.25f * 0.25f, Grading.AdjustDetail(0.75f, 100f, 50f), 5);
        // The points 0, 0.5 and 1 stay fixed, and 2 clamps to 1.
        Assert.Equal(new[] { 0f, 0.5f, 1f, 1f }, new[] { 0f, 0.5f, 1f, 2f }.Select(v => Grading.AdjustDetail(v, 100f, 100f)));
    }
}
