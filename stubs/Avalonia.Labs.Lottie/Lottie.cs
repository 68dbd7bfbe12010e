// Stand-in for Avalonia.Labs.Lottie's Lottie control (the package is not served here). No animation renderer
// is rebuilt: it is a plain control that takes Path and RepeatCount and shows nothing.
using Avalonia;
using Avalonia.Controls;

namespace Avalonia.Labs.Lottie;

public class Lottie : Control
{
    public static readonly StyledProperty<string?> PathProperty =
        AvaloniaProperty.Register<Lottie, string?>(nameof(Path));

    public static readonly StyledProperty<int> RepeatCountProperty =
        AvaloniaProperty.Register<Lottie, int>(nameof(RepeatCount));

    public string? Path
    {
        get => GetValue(PathProperty);
        set => SetValue(PathProperty, value);
    }

    public int RepeatCount
    {
        get => GetValue(RepeatCountProperty);
        set => SetValue(RepeatCountProperty, value);
    }
}
