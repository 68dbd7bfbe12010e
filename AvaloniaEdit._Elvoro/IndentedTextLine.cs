using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

namespace AvaloniaEdit._Elvoro;

// Text line wrapper that shifts the rendered content horizontally by [Indent],
// while exposing hit-testing that compensates for the shift so selection and
// caret positioning still work.
internal sealed class IndentedTextLine : TextLine
{
    private readonly TextLine _inner;

    public IndentedTextLine(TextLine inner, double indent)
    {
        _inner = inner;
        Indent = indent;
    }

    public double Indent { get; }

    // The unindented underlying line.
    public TextLine Inner => _inner;

    public override void Draw(DrawingContext drawingContext, Point lineOrigin)
    {
        // Only X is shifted; the vertical origin and baseline stay as given, so indented and
        // unindented lines share the same row geometry.
        _inner.Draw(drawingContext, new Point(lineOrigin.X + Indent, lineOrigin.Y));
    }

    public override double GetDistanceFromCharacterHit(CharacterHit characterHit)
    {
        // Distances are reported in indented coordinates so the caret lands on the drawn glyphs.
        // For example, an indent of 20 and an inner distance of 35 give 55.
        return Indent + _inner.GetDistanceFromCharacterHit(characterHit);
    }

    public override CharacterHit GetCharacterHitFromDistance(double distance)
    {
        // This is the inverse of GetDistanceFromCharacterHit. With an indent of 20, a click at 55
        // is looked up at inner distance 35.
        return _inner.GetCharacterHitFromDistance(distance - Indent);
    }

    public override double Start => Indent + _inner.Start;

    /// <summary>
    /// The reported width includes the indent, so callers measuring the line see the shifted
    /// extent.
    /// </summary>
    public override double Width => Indent + _inner.Width;

    public override double WidthIncludingTrailingWhitespace =>
        Indent + _inner.WidthIncludingTrailingWhitespace;

    // Bounds are shifted by the indent, as the drawn glyphs are, so selections cover them.
    public override IReadOnlyList<TextBounds> GetTextBounds(int firstTextSourceCharacterIndex, int textLength)
    {
        var shift = new Vector(Indent, 0);
        return _inner.GetTextBounds(firstTextSourceCharacterIndex, textLength)
            .Select(bounds => NewTextBounds(bounds.Rectangle.Translate(shift), bounds.FlowDirection, bounds.TextRunBounds
                .Select(run => NewTextRunBounds(run.Rectangle.Translate(shift), run.TextSourceCharacterIndex, run.Length, run.TextRun))
                .ToList()))
            .ToList();
    }

    // Avalonia builds text bounds through internal constructors only.
    [UnsafeAccessor(UnsafeAccessorKind.Constructor)]
    private static extern TextBounds NewTextBounds(Rect bounds, FlowDirection flowDirection, IList<TextRunBounds> runBounds);

    [UnsafeAccessor(UnsafeAccessorKind.Constructor)]
    private static extern TextRunBounds NewTextRunBounds(Rect bounds, int firstCharacterIndex, int length, TextRun textRun);

    // Collapsing produces a new collapsed line; we re-wrap it so the indent survives
    // when the line is later drawn or hit-tested again.
    public override TextLine Collapse(params TextCollapsingProperties[] collapsingPropertiesList)
    {
        return new IndentedTextLine(_inner.Collapse(collapsingPropertiesList), Indent);
    }

    // Justification mutates the inner line in place (e.g. distributes space); the
    // indent is a layout-time shift and is preserved as-is.
    public override void Justify(JustificationProperties justificationProperties)
    {
        _inner.Justify(justificationProperties);
    }

    // --- Delegated metadata ------------------------------------------------------

    public override IReadOnlyList<TextRun> TextRuns => _inner.TextRuns;

    /// <summary>
    /// Source indexes, lengths and vertical metrics don't depend on the horizontal shift, so they
    /// pass through unchanged.
    /// </summary>
    public override int FirstTextSourceIndex => _inner.FirstTextSourceIndex;

    public override int Length => _inner.Length;

    public override TextLineBreak? TextLineBreak => _inner.TextLineBreak;

    public override double Baseline => _inner.Baseline;

    public override double Extent => _inner.Extent;

    public override bool HasCollapsed => _inner.HasCollapsed;

    public override bool HasOverflowed => _inner.HasOverflowed;

    public override double Height => _inner.Height;

    public override int NewLineLength => _inner.NewLineLength;

    public override double OverhangAfter => _inner.OverhangAfter;

    public override double OverhangLeading => _inner.OverhangLeading;

    public override double OverhangTrailing => _inner.OverhangTrailing;

    public override int TrailingWhitespaceLength => _inner.TrailingWhitespaceLength;

    // --- Delegated caret navigation ---------------------------------------------

    public override CharacterHit GetNextCaretCharacterHit(CharacterHit characterHit)
    {
        // Caret navigation works on character hits rather than distances, so no indent adjustment
        // is needed.
        return _inner.GetNextCaretCharacterHit(characterHit);
    }

    public override CharacterHit GetPreviousCaretCharacterHit(CharacterHit characterHit)
    {
        return _inner.GetPreviousCaretCharacterHit(characterHit);
    }

    public override CharacterHit GetBackspaceCaretCharacterHit(CharacterHit characterHit)
    {
        return _inner.GetBackspaceCaretCharacterHit(characterHit);
    }

    public override void Dispose()
    {
        // The wrapper owns the inner line, so disposing the wrapper disposes it.
        _inner.Dispose();
    }
}
