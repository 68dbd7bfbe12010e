using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media.TextFormatting;
using Avalonia.Media.TextFormatting.Unicode;

namespace AvaloniaEdit._Elvoro;

// Stretches a wrapped, block-aligned paragraph line out to its available width.
//
// The leftover space is split across the line's inter-word break opportunities,
// and the adjustment is folded into the advance of the glyph at each break so the
// renderer places subsequent content in the right place.
internal sealed class InterWordJustification : JustificationProperties
{
    public InterWordJustification(double width)
    {
        Width = width;
    }

    public override double Width { get; }

    public override void Justify(TextLine textLine)
    {
        var width = Width;
        if (double.IsInfinity(width) || double.IsNaN(width))
            return;

        // Collect the source-character offset of every *internal* inter-word break
        // (mandatory hard line breaks are not stretched — they end the paragraph).
        var breakOffsets = new Queue<int>();
        var sourceOffset = textLine.FirstTextSourceIndex;
        foreach (var run in textLine.TextRuns)
        {
            var text = run.Text;
            // Skipping before sourceOffset advances matches the second pass, which keeps the
            // offsets of both passes aligned.
            if (text.IsEmpty)
                continue;

            var lineBreaks = new LineBreakEnumerator(text.Span);
            while (lineBreaks.MoveNext(out var lineBreak))
            {
                if (lineBreak.Required)
                    continue;

                // Only boundaries strictly inside the run count.
                if (lineBreak.PositionWrap == run.Length)
                    continue;

                // PositionMeasure excludes trailing whitespace, so the offset points at the gap
                // after the word rather than at the start of the next word.
                breakOffsets.Enqueue(sourceOffset + lineBreak.PositionMeasure);
            }

            sourceOffset += run.Length;
        }

        // A line without internal breaks, such as a single word, stays unstretched. This also
        // avoids a division by zero.
        if (breakOffsets.Count == 0)
            return;

        // A line wider than the target is clamped to zero extra. For example, a width of 300, a
        // line width of 270 and 3 breaks give 10 per gap.
        var extra = Math.Max(0d, width - textLine.WidthIncludingTrailingWhitespace) / breakOffsets.Count;
        if (extra <= 0d)
            return;

        // Walk the runs again and apply [extra] to the glyph at each queued break
        // offset. Skipping zero-length text runs (e.g. the empty [FlowDirectionTextRun]
        // markers) keeps the source-character arithmetic aligned with the actual
        // glyph stream.
        sourceOffset = textLine.FirstTextSourceIndex;
        foreach (var run in textLine.TextRuns)
        {
            var runStart = sourceOffset;
            var runEnd = sourceOffset + run.Length;

            if (run.Text.IsEmpty)
                continue;

            if (run is ShapedTextRun shaped)
            {
                var glyphRun = shaped.GlyphRun;
                var buffer = shaped.ShapedBuffer;
                while (breakOffsets.Count > 0)
                {
                    var pendingOffset = breakOffsets.Peek();
                    // Offsets are queued in ascending order. Any offset behind the current run
                    // belongs to a skipped run and is discarded.
                    if (pendingOffset < runStart)
                    {
                        breakOffsets.Dequeue();
                        continue;
                    }

                    if (pendingOffset >= runEnd)
                        break;

                    breakOffsets.Dequeue();

                    // Converts the absolute source offset into the cluster numbering of the glyph
                    // run. For a run starting at 40 whose clusters start at 0, a break at 45 gives
                    // a target of 5.
                    var localOffset = Math.Max(0, runStart - glyphRun.Metrics.FirstCluster);
                    var target = pendingOffset - localOffset;
                    var glyphIndex = glyphRun.FindGlyphIndex(target);
                    var info = buffer[glyphIndex];
                    buffer[glyphIndex] = new GlyphInfo(
                        info.GlyphIndex,
                        info.GlyphCluster,
                        info.GlyphAdvance + extra);
                }

                // Writing the buffer back is what lets the glyph run see the widened advances.
                glyphRun.GlyphInfos = buffer;
            }
            else
            {
                // Breaks inside runs that carry no glyphs to stretch are dropped.
                while (breakOffsets.Count > 0 && breakOffsets.Peek() < runEnd)
                    breakOffsets.Dequeue();
            }

            sourceOffset = runEnd;
        }
    }
}
