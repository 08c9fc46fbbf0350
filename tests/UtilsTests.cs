/*
 * Checks that OlMathUtils parses text with a fallback value, wraps numbers into a range and draws
 * random integers, with the culture set to invariant for every test.
 */
using System.Globalization;
using System.Threading;
using CyvoRa;
using Xunit;

public class UtilsTests
{
    /// <summary>
    /// Fixes the decimal point as "." so "1.5" parses the same on any machine.
    /// </summary>
    public UtilsTests() { Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture; }

    [Fact]
    public void TryParseGivesTheParsedValueOrTheBackup()
    {
        Assert.Equal(1.5f, OlMathUtils.TryParse("1.5", 9f));
        Assert.Equal(9f, OlMathUtils.TryParse("x", 9f));
        Assert.Equal(9f, OlMathUtils.TryParse(null, 9f));
        Assert.Equal(1500f, OlMathUtils.TryParse("1.5", 0f, 1000f));
        Assert.Equal(4, OlMathUtils.TryParse("4", 7));
        Assert.Equal(7, OlMathUtils.TryParse("4.5", 7));
        // 2.5 times 3 gives 7.5, which these asserts expect to end up as 7.
        Assert.Equal(7, OlMathUtils.TryParse("2.5", 0, 3f));
        Assert.True(OlMathUtils.TryParse("TRUE", false));
        Assert.True(OlMathUtils.TryParse("0", true));
    }

    [Fact]
    public void WrapKeepsValuesInsideTheRange()
    {
        // -3 plus 5 is 2, inside 0 to 4.
        Assert.Equal(2, OlMathUtils.WrapInt(-3, 5));
        Assert.Equal(1, OlMathUtils.WrapInt(11, 5));
        Assert.Equal(1.5f, OlMathUtils.WrapFloat(-0.5f, 2f));
    }

    [Fact]
    public void RandomIntegersStayBelowTheTotalAndRangesIncludeTheirMaximum()
    {
        bool sawMax = false;
        for (int ii = 0; ii < 500; ++ii)
        {
            int n = OlMathUtils.RandomInt(3);
            Assert.InRange(n, 0, 2);
            int r = OlMathUtils.RandomRangeInt(1, 2);
            Assert.InRange(r, 1, 2);
            // Passes only if 2 appears at least once, which shows the maximum is included.
            sawMax |= r == 2;
        }
        Assert.True(sawMax);
    }
}
