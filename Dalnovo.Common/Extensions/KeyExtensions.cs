using Avalonia.Input;
using SharpHook.Data;

namespace Dalnovo.Common.Extensions;

public static class KeyExtensions
{
    /// <summary>
    /// For example [VcLeftMeta, VcLeftShift, VcV] gives "Meta + Shift + V".
    /// </summary>
    public static string FormatKeyCombo(KeyCode[] keys) => string.Join(" + ", keys.Select(FormatKey));

    private static string FormatKey(KeyCode key)
    {
        var name = key.ToString();
        name = name.StartsWith("Vc") ? name[2..] : name;
        name = name.StartsWith("Left") && name.Length > 4 ? name[4..]
            : name.StartsWith("Right") && name.Length > 5 ? name[5..] : name;
        return name == "Control" ? "Ctrl" : name;
    }

    public static KeyCode ToKeyCode(this Key key) => key switch
    {
        >= Key.A and <= Key.Z => KeyCode.VcA + (key - Key.A),
        >= Key.D0 and <= Key.D9 => KeyCode.Vc0 + (key - Key.D0),
        >= Key.NumPad0 and <= Key.NumPad9 => KeyCode.Vc0 + (key - Key.NumPad0),
        >= Key.F1 and <= Key.F12 => KeyCode.VcF1 + (key - Key.F1),
        Key.Escape => KeyCode.VcEscape,
        Key.Enter => KeyCode.VcEnter,
        Key.Tab => KeyCode.VcTab,
        Key.Back => KeyCode.VcBackspace,
        Key.Space => KeyCode.VcSpace,
        Key.Delete => KeyCode.VcDelete,
        Key.Insert => KeyCode.VcInsert,
        Key.Home => KeyCode.VcHome,
        Key.End => KeyCode.VcEnd,
        Key.PageUp => KeyCode.VcPageUp,
        Key.PageDown => KeyCode.VcPageDown,
        Key.Left => KeyCode.VcLeft,
        Key.Right => KeyCode.VcRight,
        Key.Up => KeyCode.VcUp,
        Key.Down => KeyCode.VcDown,
        Key.LeftShift => KeyCode.VcLeftShift,
        Key.RightShift => KeyCode.VcRightShift,
        Key.LeftCtrl => KeyCode.VcLeftControl,
        Key.RightCtrl => KeyCode.VcRightControl,
        Key.LeftAlt => KeyCode.VcLeftAlt,
        Key.RightAlt => KeyCode.VcRightAlt,
        Key.LWin => KeyCode.VcLeftMeta,
        Key.RWin => KeyCode.VcRightMeta,
        _ => KeyCode.VcUndefined
    };
}
