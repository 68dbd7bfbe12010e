using Avalonia;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Dalnovo.Common.Interops;
using Dalnovo.Modules.Settings.Services;
using System.Threading.Tasks;

namespace Dalnovo.Modules.Clipboard.Windows;

public partial class ClipboardWindow : Window
{
    private readonly IWindowInterop _windowInterop;
    private readonly ISettingsService _settingsService;
    private readonly MouseClickDetection _mouseClickDetection;

    private int _width;
    private int _height;
    private int _x;
    private int _y;
    /// <summary>
    /// Starts as true because the constructor places the window at its visible position.
    /// </summary>
    private bool _isVisible = true;
    private nint _previousActiveWindow = IntPtr.Zero;

    public WindowPositionMode PositionMode { get; set; } = WindowPositionMode.Bottom;

    private readonly TimeSpan _animationDuration = TimeSpan.FromMilliseconds(250);
    private readonly Easing _showEasing = new CubicEaseOut();
    private readonly Easing _hideEasing = new CubicEaseIn();

    private CancellationTokenSource? _animationCancellationSource;
    /// <summary>
    /// 0 or 1; set with Interlocked so a show and a hide cannot run their animations at the same
    /// time.
    /// </summary>
    private volatile int _isAnimatingFlag;

    public ClipboardWindow(IWindowInterop windowInterop, ISettingsService settingsService, MouseClickDetection mouseClickDetection)
    {
        _windowInterop = windowInterop;
        _settingsService = settingsService;
        _mouseClickDetection = mouseClickDetection;

        InitializeComponent();

        // With no primary screen the size and position stay unset and the window keeps the XAML
        // defaults.
        var primaryScreen = Screens.Primary;
        if (primaryScreen == null)
            return;

        var bounds = primaryScreen.Bounds;

        _width = bounds.Width;
        // Fixed height in pixels; the width covers the whole primary screen.
        _height = 500;
        _x = bounds.X;
        UpdateYPosition(bounds);

        // Width and Height are in Avalonia units, so the pixel sizes are scaled down to them.
        Width = _width / primaryScreen.Scaling;
        Height = _height / primaryScreen.Scaling;
        Position = GetVisiblePosition();
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        // HideFromAltTab is now called in OnLoaded to apply immediately
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        var handle = TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;

        // Hide from Alt+Tab immediately during initialization to prevent visual flickering
        _windowInterop.HideFromAltTab(handle);

        // Set window to be always on top
        _windowInterop.SetWindowOnTop(handle);

        // Load window position mode from settings
        var settings = await _settingsService.GetSettingsAsync();
        // Returns early when the mode equals the default Bottom, so padding and Y are only
        // recomputed for Top.
        SetPositionMode(settings.ClipboardWindowPosition);
    }

    public override void Show()
    {
        // Store the currently active window before showing our window
        _previousActiveWindow = _windowInterop.GetActiveWindow();

        // The previous window must be captured before showing, because showing changes which
        // window is active.
        base.Show();

        _mouseClickDetection?.StartDetection();

        var handle = TryGetPlatformHandle()?.Handle;
        if (handle == null || handle == IntPtr.Zero) return;

        // Showing alone may not take focus from another app, so the window is explicitly brought
        // to the front.
        _windowInterop.BringToForeground(handle.Value);
    }

    public override void Hide()
    {
        _mouseClickDetection?.StopDetection();
        // Hide first, so focus can go back to the previous window without this one taking it
        // again.
        base.Hide();

        // Restore focus to the previously active window
        RestorePreviousFocus();
    }

    protected override void OnClosed(EventArgs e)
    {
        _mouseClickDetection?.Dispose();
        base.OnClosed(e);

        // Restore focus when window is closed
        RestorePreviousFocus();
    }

    // public_APIs

    /// <summary>
    /// Toggles the window visibility with animation.
    /// </summary>
    /// <param name="automaticallyManageWindowVisibility">
    /// When true, automatically shows/hides the window. When false, caller is responsible for window visibility management.
    /// Useful when animation completion callbacks need to perform cleanup before hiding the window.
    /// </param>
    public async Task AnimateToggle(bool automaticallyManageWindowVisibility = true)
    {
        // Toggling relies on _isVisible, which changes only when an animation finishes; a toggle
        // during an animation is dropped by the flag check.
        if (_isVisible)
        {
            await AnimateHide();
            if (automaticallyManageWindowVisibility)
                Hide();

            // Focus restoration is now handled in Hide() method using RestorePreviousFocus()
        }
        else
        {
            if (automaticallyManageWindowVisibility)
                Show();
            // Show must come first so the slide-in is visible.
            await AnimateShow();
        }
    }

    public async Task AnimateShow()
    {
        // Atomic check-and-set to prevent race conditions
        if (Interlocked.CompareExchange(ref _isAnimatingFlag, 1, 0) != 0)
            return; // Already animating

        try
        {
            if (_isVisible)
                return;

            _animationCancellationSource?.Cancel();
            _animationCancellationSource?.Dispose();
            _animationCancellationSource = new CancellationTokenSource();

            // Jump off-screen before sliding, so the slide starts from the edge instead of the
            // last spot.
            Position = GetHiddenPosition();
            await AnimatePositionAsync(GetHiddenPosition(), GetVisiblePosition(), _showEasing,
                _animationCancellationSource.Token);

            // Focus the ListBox once the window is in place
            var clipboardView = this.FindControl<Views.ClipboardView>("ClipboardView");
            var listBox = clipboardView?.FindControl<ListBox>("ClipboardListBox");
            listBox?.Focus();

            // Set only when the slide finishes; a cancelled slide leaves the window counted as
            // hidden.
            _isVisible = true;
        }
        catch (OperationCanceledException)
        {
            // Animation was cancelled, this is expected behavior
        }
        finally
        {
            Interlocked.Exchange(ref _isAnimatingFlag, 0);
        }
    }

    public async Task AnimateHide()
    {
        // Atomic check-and-set to prevent race conditions
        if (Interlocked.CompareExchange(ref _isAnimatingFlag, 1, 0) != 0)
            return; // Already animating or hidden

        try
        {
            if (!_isVisible)
                return;

            _animationCancellationSource?.Cancel();
            _animationCancellationSource?.Dispose();
            _animationCancellationSource = new CancellationTokenSource();

            await AnimatePositionAsync(GetVisiblePosition(), GetHiddenPosition(), _hideEasing,
                _animationCancellationSource.Token);

            _isVisible = false;
        }
        catch (OperationCanceledException)
        {
            // Animation was cancelled, this is expected behavior
        }
        finally
        {
            Interlocked.Exchange(ref _isAnimatingFlag, 0);
        }
    }

    private async Task AnimatePositionAsync(PixelPoint start, PixelPoint end, Easing easing,
        CancellationToken cancellationToken = default)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // 250 ms, eased from start to end.
        var totalDurationMs = (int)_animationDuration.TotalMilliseconds;

        while (stopwatch.ElapsedMilliseconds < totalDurationMs)
        {
            // Check for cancellation
            cancellationToken.ThrowIfCancellationRequested();

            // Calculate progress (0.0 to 1.0)
            var progress = Math.Min(1.0, (double)stopwatch.ElapsedMilliseconds / totalDurationMs);

            // Apply easing
            var easedProgress = easing.Ease(progress);

            // Calculate intermediate position
            var currentX = start.X + (int)((end.X - start.X) * easedProgress);
            // Example: a bottom panel on a 1080-pixel screen moves from Y 1080 to 580, and at an
            // eased progress of 0.5 it sits at 830.
            var currentY = start.Y + (int)((end.Y - start.Y) * easedProgress);

            // Update position
            Position = new PixelPoint(currentX, currentY);

            // Break if animation is complete
            if (progress >= 1.0)
                break;

            // Delay for ~60fps
            var nextFrameDelay = 16 - (int)(stopwatch.ElapsedMilliseconds % 16);
            // The delay lines up with 16 ms frame boundaries (about 60 fps); when elapsed time is
            // 40 ms, it waits 8 ms.
            if (nextFrameDelay > 0)
            {
                await Task.Delay(nextFrameDelay, cancellationToken);
            }
        }

        // Ensure final position is exact
        Position = end;
    }

    private void UpdateYPosition(PixelRect screenBounds)
    {
        // Bottom uses Height minus the window height and ignores bounds.Y; Top uses bounds.Y.
        _y = PositionMode == WindowPositionMode.Bottom ? screenBounds.Height - _height : screenBounds.Y;
    }

    private PixelPoint GetVisiblePosition()
    {
        return new PixelPoint(_x, _y);
    }

    private PixelPoint GetHiddenPosition()
    {
        // The hidden spot is one window height past the visible edge, below for Bottom and above
        // for Top.
        return PositionMode == WindowPositionMode.Bottom
            ? new PixelPoint(_x, _y + _height)
            : new PixelPoint(_x, _y - _height);
    }

    public void SetPositionMode(WindowPositionMode mode)
    {
        if (PositionMode == mode)
            return;

        PositionMode = mode;

        // Update Y position based on new mode
        if (OperatingSystem.IsMacOS() && PositionMode == WindowPositionMode.Top)
        {
            // 45 pixels at the top keep the content clear of the macOS menu bar in Top mode.
            MainContent.Padding = new Thickness(0, 45, 0, 0); // Add top padding for macOS top mode
        }
        else
        {
            MainContent.Padding = new Thickness(0); // No padding for other modes
        }

        var primaryScreen = Screens.Primary;
        if (primaryScreen == null)
            return;

        UpdateYPosition(primaryScreen.Bounds);

        // A hidden window gets the new Y the next time AnimateShow runs.
        if (_isVisible)
        {
            Position = GetVisiblePosition();
        }
    }

    // private helpers

    private async void InputElement_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape)
            return;

        e.Handled = true;

        // Uses the shared App instance and not this window; hide runs after the slide, so focus
        // comes back at the end.
        await App.ClipboardWindow!.AnimateHide();
        App.ClipboardWindow.Hide();
    }

    private void RestorePreviousFocus()
    {
        if (_previousActiveWindow == IntPtr.Zero)
            return;

        try
        {
            _windowInterop.SetActiveWindow(_previousActiveWindow);
        }
        catch (Exception)
        {
            // Ignore errors when restoring focus
        }
        finally
        {
            // Cleared in every case, so a later Hide or Close does not move focus to a stale
            // window.
            _previousActiveWindow = IntPtr.Zero;
        }
    }
}
