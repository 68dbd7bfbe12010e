/*
 * Asks the user for accessibility permission through the injected interop and lets them continue
 * once it is granted. The constructor subscribes to PermissionChanged and starts monitoring;
 * OnClosed unsubscribes and stops it. Each change event swaps the check and continue buttons.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Dalnovo.Common.Interops;

namespace Dalnovo.Modules.Settings.Windows;

public partial class PermissionWindow : Window
{
    private readonly IPermissionInterop? _permissionInterop;

    public PermissionWindow(IPermissionInterop permissionInterop)
    {
        InitializeComponent();

        _permissionInterop = permissionInterop;

        // Subscribing before monitoring starts lets any change reported from then on reach the
        // handler.
        _permissionInterop.PermissionChanged += PermissionInterop_PermissionChanged;
        _permissionInterop.StartPermissionMonitoring();

        // Wire up window controls
        CloseButton.Click += (_, _) => Close();
        MinimizeButton.Click += (_, _) => WindowState = WindowState.Minimized;

        // Wire up button events
        CheckPermissionButton.Click += CheckPermissionButton_Click;
        ContinueButton.Click += ContinueButton_Click;
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // The field is nullable, so cleanup is skipped when it was never set.
        if (_permissionInterop is null)
        {
            return;
        }

        _permissionInterop.PermissionChanged -= PermissionInterop_PermissionChanged;
        _permissionInterop.StopPermissionMonitoring();
    }

    private void CheckPermissionButton_Click(object? sender, RoutedEventArgs e)
        => _permissionInterop?.RequestAccessibilityPermission();

    private void PermissionInterop_PermissionChanged(object? sender, PermissionChangedEventArgs e)
    {
        // Invoke runs the visibility updates on the UI thread and waits for them.
        Dispatcher.UIThread.Invoke(() =>
        {
            // Exactly one button shows: Check while not granted, Continue once granted.
            CheckPermissionButton.IsVisible = !e.IsGranted;
            ContinueButton.IsVisible = e.IsGranted;
        });
    }

    private void ContinueButton_Click(object? sender, RoutedEventArgs e)
        => Close();

    private void Window_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left-button press starts dragging the window.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            BeginMoveDrag(e);
        }
    }
}
