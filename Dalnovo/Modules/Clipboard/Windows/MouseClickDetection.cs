using System;
using Avalonia;
using Dalnovo.Common.Services;
using SharpHook.Data;

namespace Dalnovo.Modules.Clipboard.Windows;

/// <summary>
/// Handles mouse click operations that require hiding the clipboard window.
/// </summary>
public sealed class MouseClickDetection : IDisposable
{
    private readonly IGlobalHookService _hookService;
    private Guid? _mouseCallbackId;
    private bool _isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="MouseClickDetection"/> class.
    /// </summary>
    /// <param name="hookService">The global hook service.</param>
    /// <exception cref="ArgumentNullException">Thrown when hookService is null.</exception>
    public MouseClickDetection(IGlobalHookService hookService)
    {
        _hookService = hookService ?? throw new ArgumentNullException(nameof(hookService));
    }

    /// <summary>
    /// Starts detecting mouse clicks.
    /// </summary>
    public void StartDetection()
    {
        // A non-null id means a callback is already registered. Returning here keeps repeat calls
        // from adding a second callback.
        if (_mouseCallbackId != null)
        {
            return;
        }
        
        // Start the global hook service
        if (!_hookService.IsRunning)
        {
            _hookService.Start();
        }
        
        // Register for left mouse button presses through the global hook service
        _mouseCallbackId = _hookService.RegisterMousePressedCallback(
            (position, button) => OnMousePressed(position, button),
            MouseButton.Button1
        );
    }

    /// <summary>
    /// Stops detecting mouse clicks.
    /// </summary>
    public void StopDetection()
    {
        if (_mouseCallbackId != null)
        {
            _hookService.UnregisterMouseCallback(_mouseCallbackId.Value);
            // Cleared so that a later StartDetection registers again and repeat stops do nothing.
            _mouseCallbackId = null;
        }
    }

    /// <summary>
    /// async void because the hook callback returns nothing. An exception thrown after the await is
    /// not returned to the hook service.
    /// </summary>
    private async void OnMousePressed(Point position, MouseButton button)
    {
        // Only process clicks when the clipboard window is visible
        if (!App.ClipboardWindow.IsVisible)
        {
            return;
        }

        // Check if the click is outside the clipboard window bounds
        var windowBounds = new Rect(
            App.ClipboardWindow.Position.X,
            App.ClipboardWindow.Position.Y,
            App.ClipboardWindow.Width * App.ClipboardWindow.DesktopScaling,
            App.ClipboardWindow.Height * App.ClipboardWindow.DesktopScaling);

        // Compares screen coordinates from the hook against the window's Position plus its Width
        // and Height. Position is in pixels while Width and Height are in Avalonia units, so the
        // size is scaled to pixels first.
        if (windowBounds.Contains(position))
        {
            return; // Click is inside the window, let it be handled normally
        }

        // Hide the clipboard window when clicking outside
        await App.ClipboardWindow.AnimateHide();
        // Runs only after the hide animation completes, so the window stays visible until the
        // animation ends.
        App.ClipboardWindow.Hide();
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // Makes Dispose idempotent, so a second call does not unregister the callback again.
        if (_isDisposed) return;

        if (disposing)
        {
            StopDetection();
        }

        _isDisposed = true;
    }
}
