using System;
using TelnoRen.Present.Report;
using Xunit;

namespace MotionCatalyst.Tests.PresentReport;

public class TextUtilsTests
{
    // Lines are separated by '|' in the expected values. A word goes on the current line only while the line stays
    // shorter than maxLength (the separating space counted), so "three four" (10) wraps at 10; punctuation gets a
    // space after it, so a split can happen there; line breaks and <br> become plain spaces.
    [Theory]
    [InlineData("one two three four", 10, " one two|three|four")]
    [InlineData("one two three four", 11, " one two|three four")]
    [InlineData("a,b.c", 4, " a,|b.|c")]
    [InlineData("one\r\ntwo<br>three", 40, " one two three")]
    [InlineData("", 5, "")]
    public void Wrap_SplitsTextIntoLinesShorterThanMaxLength(string text, int maxLength, string expected)
    {
        var lines = TextUtils.Wrap(text, maxLength);

        Assert.Equal(expected, string.Join("|", lines));
    }

    [Fact]
    public void Wrap_KeepsATagOnTheCurrentLineWhateverItsLength()
    {
        var lines = TextUtils.Wrap("go <a href=link> now", 6);

        Assert.Equal(new[] { " go <a href=link>", "now" }, lines);
    }

    [Fact]
    public void Wrap_WithNoMaxLength_Throws()
    {
        Assert.Throws<DivideByZeroException>(() => TextUtils.Wrap("text", 0));
    }
}
