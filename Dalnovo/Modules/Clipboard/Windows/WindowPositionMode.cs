namespace Dalnovo.Modules.Clipboard.Windows;

public enum WindowPositionMode
{
    Bottom,
    Top
}
