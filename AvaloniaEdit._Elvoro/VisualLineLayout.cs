using Avalonia.Media;

namespace AvaloniaEdit._Elvoro;

/// <summary>
/// Block-level layout settings of a visual line: its alignment and the indentation
/// of its first wrapped line.
/// </summary>
/// <param name="Alignment">The block-level text alignment, including justify.</param>
/// <param name="FirstLineIndent">Pixel indentation applied to the first wrapped line only.</param>
public readonly record struct VisualLineLayout(
    TextAlignment Alignment, double FirstLineIndent = 0d);
