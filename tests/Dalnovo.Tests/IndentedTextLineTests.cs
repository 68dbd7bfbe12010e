using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using AvaloniaEdit._Elvoro;

namespace Dalnovo.Tests;

public class IndentedTextLineTests
{
    [AvaloniaFact]
    public void TextBounds_AreShiftedByTheIndent_AsTheDrawnGlyphs()
    {
        using var layout = new TextLayout("indented words", Typeface.Default, 14, Brushes.Black);
        var inner = layout.TextLines[0];
        var (lineX, runX) = (inner.GetTextBounds(3, 5)[0].Rectangle.X, inner.GetTextBounds(3, 5)[0].TextRunBounds[0].Rectangle.X);

        var bounds = new IndentedTextLine(inner, 20).GetTextBounds(3, 5)[0];
        Assert.Equal(lineX + 20, bounds.Rectangle.X);
        Assert.Equal(runX + 20, bounds.TextRunBounds[0].Rectangle.X);
    }
}
