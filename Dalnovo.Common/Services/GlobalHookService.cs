using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Threading;
using SharpHook;
using SharpHook.Data;

namespace Dalnovo.Common.Services;

/// <summary>
/// Global keyboard and mouse listener over SharpHook. A hotkey's action runs once each time all its keys are
/// held; callbacks run on the UI thread.
/// </summary>
public class GlobalHookService : IGlobalHookService, IDisposable
{
    private readonly ConcurrentDictionary<Guid, (KeyCode[] Keys, Action Action)> _hotkeys = new();
    private readonly ConcurrentDictionary<Guid, (Action<Point, MouseButton> Callback, MouseButton Button)> _mouseCallbacks = new();
    private readonly HashSet<KeyCode> _pressedKeys = [];
    private readonly HashSet<Guid> _firedHotkeys = [];
    private SimpleGlobalHook? _hook;

    public bool IsRunning => _hook?.IsRunning == true;

    public void Start()
    {
        if (_hook is not null)
            return;

        _hook = new SimpleGlobalHook();
        _hook.KeyPressed += OnKeyPressed;
        _hook.KeyReleased += OnKeyReleased;
        _hook.MousePressed += OnMousePressed;
        _ = _hook.RunAsync();
    }

    public void Stop()
    {
        _hook?.Dispose();
        _hook = null;
        lock (_pressedKeys)
        {
            _pressedKeys.Clear();
            _firedHotkeys.Clear();
        }
    }

    public Guid RegisterHotkey(KeyCode[] keys, Action action)
    {
        var id = Guid.NewGuid();
        _hotkeys[id] = (keys, action);
        return id;
    }

    public void UnregisterHotkey(Guid id) => _hotkeys.TryRemove(id, out _);

    public Guid RegisterMousePressedCallback(Action<Point, MouseButton> callback, MouseButton button)
    {
        var id = Guid.NewGuid();
        _mouseCallbacks[id] = (callback, button);
        return id;
    }

    public void UnregisterMouseCallback(Guid id) => _mouseCallbacks.TryRemove(id, out _);

    private void OnKeyPressed(object? sender, KeyboardHookEventArgs e)
    {
        lock (_pressedKeys)
        {
            _pressedKeys.Add(e.Data.KeyCode);
            foreach (var (id, hotkey) in _hotkeys)
            {
                if (hotkey.Keys.Length == 0 || !hotkey.Keys.All(_pressedKeys.Contains) || !_firedHotkeys.Add(id))
                    continue;

                Dispatcher.UIThread.Post(hotkey.Action);
            }
        }
    }

    private void OnKeyReleased(object? sender, KeyboardHookEventArgs e)
    {
        lock (_pressedKeys)
        {
            _pressedKeys.Remove(e.Data.KeyCode);
            // A hotkey fires again only after one of its keys was let go.
            _firedHotkeys.RemoveWhere(id => !_hotkeys.TryGetValue(id, out var hotkey) || hotkey.Keys.Contains(e.Data.KeyCode));
        }
    }

    private void OnMousePressed(object? sender, MouseHookEventArgs e)
    {
        var position = new Point(e.Data.X, e.Data.Y);
        foreach (var (callback, button) in _mouseCallbacks.Values)
        {
            if (button == e.Data.Button)
                Dispatcher.UIThread.Post(() => callback(position, e.Data.Button));
        }
    }

    public void Dispose() => Stop();
}
