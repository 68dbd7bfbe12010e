// Stand-in for SharpHook's data types (the SharpHook package is not served here): only the members this
// project uses. Values are this stand-in's own.
namespace SharpHook.Data;

public enum KeyCode
{
    VcUndefined = 0,
    VcEscape, VcEnter, VcTab, VcBackspace, VcSpace, VcDelete, VcInsert, VcHome, VcEnd, VcPageUp, VcPageDown,
    VcLeft, VcRight, VcUp, VcDown,
    VcLeftShift, VcRightShift, VcLeftControl, VcRightControl, VcLeftAlt, VcRightAlt, VcLeftMeta, VcRightMeta,
    VcA, VcB, VcC, VcD, VcE, VcF, VcG, VcH, VcI, VcJ, VcK, VcL, VcM,
    VcN, VcO, VcP, VcQ, VcR, VcS, VcT, VcU, VcV, VcW, VcX, VcY, VcZ,
    Vc0, Vc1, Vc2, Vc3, Vc4, Vc5, Vc6, Vc7, Vc8, Vc9,
    VcF1, VcF2, VcF3, VcF4, VcF5, VcF6, VcF7, VcF8, VcF9, VcF10, VcF11, VcF12,
}

public enum MouseButton
{
    NoButton = 0,
    Button1, // left
    Button2, // right
    Button3, // middle
}

public struct KeyboardEventData
{
    public KeyCode KeyCode;
}

public struct MouseEventData
{
    public MouseButton Button;
    public short X;
    public short Y;
}
