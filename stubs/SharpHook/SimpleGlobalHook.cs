// Stand-in for SharpHook's global hook (the SharpHook package and its OS input hook are not served here).
// Where an X11 display is set it polls the global keyboard and pointer state through libX11 (XQueryKeymap,
// XQueryPointer) and raises KeyPressed, KeyReleased and MousePressed for each change, so xdotool under Xvfb
// drives it as a user's keys and mouse would. With no display it runs and raises nothing.
using System.Runtime.InteropServices;
using SharpHook.Data;

namespace SharpHook;

public class KeyboardHookEventArgs(KeyboardEventData data) : EventArgs
{
    public KeyboardEventData Data { get; } = data;
}

public class MouseHookEventArgs(MouseEventData data) : EventArgs
{
    public MouseEventData Data { get; } = data;
}

public sealed class SimpleGlobalHook : IDisposable
{
    private volatile bool _stopRequested;

    public event EventHandler<KeyboardHookEventArgs>? KeyPressed;
    public event EventHandler<KeyboardHookEventArgs>? KeyReleased;
    public event EventHandler<MouseHookEventArgs>? MousePressed;

    public bool IsRunning { get; private set; }

    /// <summary>Runs the hook on a background thread until Dispose.</summary>
    public Task RunAsync()
    {
        IsRunning = true;
        return Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
    }

    public void Dispose()
    {
        _stopRequested = true;
        IsRunning = false;
    }

    private void Run()
    {
        var display = Environment.GetEnvironmentVariable("DISPLAY") is { Length: > 0 } ? X11.XOpenDisplay(null) : 0;
        if (display == 0)
        {
            // No display: nothing to watch, the hook just stays "running".
            while (!_stopRequested) Thread.Sleep(50);
            return;
        }

        try
        {
            var root = X11.XDefaultRootWindow(display);
            var previousKeys = new byte[32];
            var keys = new byte[32];
            uint previousMask = 0;
            X11.XQueryKeymap(display, previousKeys);
            X11.XQueryPointer(display, root, out _, out _, out _, out _, out _, out _, out previousMask);

            while (!_stopRequested)
            {
                X11.XQueryKeymap(display, keys);
                for (var keycode = 8; keycode < 256; keycode++)
                {
                    var bit = 1 << (keycode & 7);
                    var was = (previousKeys[keycode >> 3] & bit) != 0;
                    var now = (keys[keycode >> 3] & bit) != 0;
                    if (was == now) continue;

                    var code = FromKeySym(X11.XkbKeycodeToKeysym(display, (byte)keycode, 0, 0));
                    var args = new KeyboardHookEventArgs(new KeyboardEventData { KeyCode = code });
                    (now ? KeyPressed : KeyReleased)?.Invoke(this, args);
                }
                (previousKeys, keys) = (keys, previousKeys);

                X11.XQueryPointer(display, root, out _, out _, out var x, out var y, out _, out _, out var mask);
                foreach (var (xMask, button) in ButtonMasks)
                {
                    if ((mask & xMask) != 0 && (previousMask & xMask) == 0)
                        MousePressed?.Invoke(this, new MouseHookEventArgs(
                            new MouseEventData { Button = button, X = (short)x, Y = (short)y }));
                }
                previousMask = mask;

                Thread.Sleep(10);
            }
        }
        finally
        {
            X11.XCloseDisplay(display);
        }
    }

    private static readonly (uint Mask, MouseButton Button)[] ButtonMasks =
    [
        (1 << 8, MouseButton.Button1), (1 << 10, MouseButton.Button2), (1 << 9, MouseButton.Button3)
    ];

    private static KeyCode FromKeySym(ulong keySym) => keySym switch
    {
        >= 0x61 and <= 0x7a => KeyCode.VcA + (int)(keySym - 0x61),
        >= 0x30 and <= 0x39 => KeyCode.Vc0 + (int)(keySym - 0x30),
        >= 0xffbe and <= 0xffc9 => KeyCode.VcF1 + (int)(keySym - 0xffbe),
        0x20 => KeyCode.VcSpace,
        0xff1b => KeyCode.VcEscape,
        0xff0d => KeyCode.VcEnter,
        0xff09 => KeyCode.VcTab,
        0xff08 => KeyCode.VcBackspace,
        0xffff => KeyCode.VcDelete,
        0xff63 => KeyCode.VcInsert,
        0xff50 => KeyCode.VcHome,
        0xff57 => KeyCode.VcEnd,
        0xff55 => KeyCode.VcPageUp,
        0xff56 => KeyCode.VcPageDown,
        0xff51 => KeyCode.VcLeft,
        0xff52 => KeyCode.VcUp,
        0xff53 => KeyCode.VcRight,
        0xff54 => KeyCode.VcDown,
        0xffe1 => KeyCode.VcLeftShift,
        0xffe2 => KeyCode.VcRightShift,
        0xffe3 => KeyCode.VcLeftControl,
        0xffe4 => KeyCode.VcRightControl,
        0xffe9 or 0xffe7 => KeyCode.VcLeftAlt,
        0xffea or 0xffe8 or 0xfe03 => KeyCode.VcRightAlt,
        0xffeb => KeyCode.VcLeftMeta,
        0xffec => KeyCode.VcRightMeta,
        _ => KeyCode.VcUndefined
    };

    private static class X11
    {
        private const string Lib = "libX11.so.6";

        [DllImport(Lib)] public static extern nint XOpenDisplay(string? name);
        [DllImport(Lib)] public static extern int XCloseDisplay(nint display);
        [DllImport(Lib)] public static extern nint XDefaultRootWindow(nint display);
        [DllImport(Lib)] public static extern int XQueryKeymap(nint display, byte[] keys);
        [DllImport(Lib)] public static extern ulong XkbKeycodeToKeysym(nint display, byte keycode, int group, int level);

        [DllImport(Lib)]
        public static extern bool XQueryPointer(nint display, nint window, out nint root, out nint child,
            out int rootX, out int rootY, out int winX, out int winY, out uint mask);
    }
}
