using Avalonia;
using SharpHook.Data;

namespace Dalnovo.Common.Services;

public interface IGlobalHookService
{
    bool IsRunning { get; }
    void Start();
    void Stop();
    Guid RegisterHotkey(KeyCode[] keys, Action action);
    void UnregisterHotkey(Guid id);
    Guid RegisterMousePressedCallback(Action<Point, MouseButton> callback, MouseButton button);
    void UnregisterMouseCallback(Guid id);
}
