/*
 * Starts the application and holds its shared runtime state. Startup fills the shared service
 * collection, builds the provider and, under a desktop lifetime, subscribes to permission changes,
 * starts power and hotkey listening, starts cache cleanup, checks for and downloads updates in the
 * background, and makes the clipboard window the main window before applying database migrations.
 * The static fields let the static helpers be called from elsewhere, but each helper returns early
 * until the provider exists. A system suspend stops the global hook and a resume restarts it. The
 * tray exit handler tears all of this down before ending the process.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Dalnovo.Common.Interops;
using Dalnovo.Common.Services;
using Dalnovo.Modules.Clipboard.Database;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.ViewModels;
using Dalnovo.Modules.Clipboard.Views;
using Dalnovo.Modules.Clipboard.Windows;
using Dalnovo.Modules.Settings.Models;
using Dalnovo.Modules.Settings.Services;
using Dalnovo.Modules.Settings.ViewModels;
using Dalnovo.Modules.Settings.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnovo;

public class App : Application
{
    /// <summary>
    /// Built once during startup; helpers that depend on it do nothing while it is null.
    /// </summary>
    private static ServiceProvider? _services;
    /// <summary>
    /// Set back to null on deactivation, so the next activation resolves a new transient instance.
    /// </summary>
    private static IPowerInterop? _powerInterop;
    private static IPermissionInterop? _permissionInterop;
    private static ISettingsService? _settingsService;
    private static IGlobalHookService? _globalHookService;
    private static ICacheCleanPeriodicService? _cleanPeriodicService;

    /// <summary>
    /// Id returned by RegisterHotkey; the toggle hotkey is unregistered through it.
    /// </summary>
    private static Guid? _hotkeyId;

    private static IUpdateService? _updateService;
    /// <summary>
    /// Written by the background update task and read by the tray update handler, so that handler
    /// stays inert until an update was found.
    /// </summary>
    private Velopack.UpdateInfo? _updateInfo;
    private NativeMenuItem? _updateTrayMenuItem;

    /// <summary>
    /// The settings and permission windows reset to null when they close, so the next Show call
    /// creates a new instance.
    /// </summary>
    public static SettingsWindow? SettingsWindow { get; private set; }
    public static PermissionWindow? PermissionWindow { get; private set; }
    public static ClipboardWindow? ClipboardWindow { get; private set; }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Registrations must all be in place before the provider is built from the collection.
        var collection = Composition.ServiceCollection;

        collection.AddCommonServices();
        collection.AddWindows();
        collection.AddViews();

        _services = collection.BuildServiceProvider();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Load services
            _settingsService = _services.GetRequiredService<ISettingsService>();
            _permissionInterop = _services.GetRequiredService<IPermissionInterop>();
            // Subscribed before the hotkey listener starts, so a permission granted later still
            // starts the hook.
            _permissionInterop.PermissionChanged += PermissionInteropOnPermissionChanged;

            // Load PowerInterop for system suspend/resume monitoring
            ActivatePowerListener();

            // Load global hotkeys
            ActivateHotkeyListener();

            // Periodic cache cleanup
            _cleanPeriodicService = _services.GetRequiredService<ICacheCleanPeriodicService>();
            _cleanPeriodicService.StartScheduler();

            // Tray events
            var trayMenuItems = TrayIcon.GetIcons(this)?.FirstOrDefault()?.Menu;
            // Uses the third entry of the first tray icon's menu as the update item; a missing
            // icon or menu leaves the field null, and a non-NativeMenuItem entry yields null.
            if (trayMenuItems is not null)
                _updateTrayMenuItem = trayMenuItems.Items[2] as NativeMenuItem;

            // Updates
            _ = Task.Run(async () =>
            {
                // Runs off the UI thread so startup does not wait on the update check. The chain
                // stops at the first false step: checks disabled, no update found, or downloads
                // disabled.
                _updateService = _services.GetRequiredService<IUpdateService>();
                var settings = await _settingsService.GetSettingsAsync();

                if (!settings.AlwaysCheckForUpdates)
                    return;

                _updateInfo = await _updateService.CheckForUpdatesAsync();
                if (_updateInfo is null)
                    return;

                if (!settings.AlwaysDownloadUpdates)
                    return;

                await _updateService.DownloadUpdateAsync(_updateInfo, (progress) =>
                {
                    // Progress below 100 is ignored, so the menu changes only once the download
                    // has finished.
                    if (progress < 100) return;

                    // Tray menu items are UI objects, so the change is posted to the UI thread.
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        if (_updateTrayMenuItem is not null)
                        {
                            // The null-forgiving operator holds because the download only starts
                            // after _updateInfo was checked to be non-null.
                            _updateTrayMenuItem.Header = $"Update to v{_updateInfo!.TargetFullRelease.Version}";
                            _updateTrayMenuItem.IsVisible = true;
                        }
                    });
                });
            });

            // Clipboard window
            ClipboardWindow = _services.GetRequiredService<ClipboardWindow>();
            ClipboardWindow.DataContext = _services.GetRequiredService<ClipboardViewModel>();

            // Prevent window from accidental closing
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // With explicit shutdown, the process ends only through the tray exit handler.
            desktop.MainWindow = ClipboardWindow;

            // Show the permission window if access is not granted
            ShowPermissionsWindow();
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
        {
            // The single-view path gets only the clipboard view, with no tray, hotkeys, cache
            // cleanup or updates.
            singleView.MainView = _services.GetRequiredService<ClipboardView>();
        }

        // The DbContext is registered as scoped, so a scope is created here and disposed once
        // migration finishes; a migration failure propagates out of startup.
        using (var scope = _services.CreateScope())
        {
            var dbContext = scope.ServiceProvider.GetRequiredService<ClipboardDbContext>();
            try
            {
                dbContext.Database.Migrate();
            }
            catch (Exception e)
            {
                throw;
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Handlers are added on every call, so each activation should be paired with a
    /// DeactivatePowerListener.
    /// </summary>
    public static void ActivatePowerListener()
    {
        if (_services is null) return;
        if (_powerInterop is null)
            _powerInterop = _services.GetRequiredService<IPowerInterop>();

        _powerInterop.SystemSuspending += OnSystemSuspending;
        _powerInterop.SystemResuming += OnSystemResuming;
        _powerInterop.StartMonitoring();
    }

    public static void DeactivatePowerListener()
    {
        if (_powerInterop is null) return;
        _powerInterop.SystemSuspending -= OnSystemSuspending;
        _powerInterop.SystemResuming -= OnSystemResuming;
        _powerInterop.StopMonitoring();
        // Disposed and cleared so the next activation starts from a fresh transient instance.
        _powerInterop.Dispose();
        _powerInterop = null;
    }

    private static void OnSystemSuspending(object? sender, EventArgs e)
    {
        DeactivateHotkeyListener();
    }

    /// <summary>
    /// Event handlers must return void, so the async delay runs inside an async void method.
    /// </summary>
    private static async void OnSystemResuming(object? sender, EventArgs e)
    {
        // Wait for the system to stabilize after resume.
        await Task.Delay(1500);
        // Checks permission again, so the hook does not restart if access was lost during sleep.
        ActivateHotkeyListener();
    }

    public static void ActivateHotkeyListener()
    {
        if (_services is null)
            return;
        // A missing permission interop counts as not granted here.
        if (_permissionInterop?.HasAccessibilityPermission() != true)
            return;

        if (_globalHookService is null)
            _globalHookService = _services.GetRequiredService<IGlobalHookService>();

        // The hook must be running before the toggle hotkey is registered on it.
        _globalHookService.Start();
        ActivateClipboardToggleHotkey();
    }

    public static void DeactivateHotkeyListener()
    {
        DeactivateClipboardToggleHotkey();
        _globalHookService?.Stop();
        // Cleared so the next activation resolves it again; as a singleton, the provider returns
        // the same instance.
        _globalHookService = null;
    }

    public static void ActivateClipboardToggleHotkey()
    {
        if (_globalHookService is null)
            return;

        // Settings are read at registration time, so a changed shortcut only applies after the
        // listener is reactivated.
        var settings = _settingsService?.GetSettings();
        if (settings is null)
            return;

        _hotkeyId = _globalHookService.RegisterHotkey(settings.ClipboardToggleShortcutKeys, ClipboardWindowToggle);
    }

    public static void DeactivateClipboardToggleHotkey()
    {
        if (_globalHookService is null || !_hotkeyId.HasValue) return;
        _globalHookService.UnregisterHotkey(_hotkeyId.Value);
    }

    public static void ShowPermissionsWindow()
    {
        if (_services is null) return;
        // Unlike the hotkey check, a missing interop counts as granted here, so the window shows
        // only when the interop reports no permission.
        if (_permissionInterop?.HasAccessibilityPermission() ?? true)
            return;

        if (PermissionWindow is null)
        {
            PermissionWindow = _services.GetRequiredService<PermissionWindow>();
            PermissionWindow.Closed += (_, _) => PermissionWindow = null;
        }

        // A minimized window is restored first, because Show and Activate alone leave it
        // minimized.
        if (PermissionWindow.WindowState == WindowState.Minimized)
            PermissionWindow.WindowState = WindowState.Normal;

        PermissionWindow.Show();
        PermissionWindow.Activate();
    }

    private void PermissionInteropOnPermissionChanged(object? sender, PermissionChangedEventArgs e)
    {
        if (e.IsGranted)
            ActivateHotkeyListener();
        else
            DeactivateHotkeyListener();
    }

    public static void ShowSettingsWindow()
    {
        if (_services is null) return;
        if (SettingsWindow is null)
        {
            SettingsWindow = _services.GetRequiredService<SettingsWindow>();
            // A fresh view model is resolved along with each new window, so the settings view
            // starts from a new state each time.
            SettingsWindow.DataContext = _services.GetRequiredService<SettingsViewModel>();
            SettingsWindow.Closed += (_, _) => SettingsWindow = null;
        }

        if (SettingsWindow.WindowState == WindowState.Minimized)
            SettingsWindow.WindowState = WindowState.Normal;

        SettingsWindow.Show();
        SettingsWindow.Activate();
    }

    private static void ClipboardWindowToggle()
    {
        // The returned task is not awaited; the call starts the toggle and returns immediately. It
        // relies on desktop startup having created the window.
        ClipboardWindow!.AnimateToggle().ConfigureAwait(true);
    }

    private void TrayIcon_OnClicked_Open(object sender, EventArgs e)
    {
        ClipboardWindow!.AnimateToggle().ConfigureAwait(true);
    }

    private void TrayIcon_OnClick_Update(object sender, EventArgs e)
    {
        // Does nothing until the background task has found an update; the menu item is only made
        // visible after its download completes.
        if (_updateService is null || _updateInfo is null)
            return;

        _updateService.ApplyUpdate();

        if (_updateTrayMenuItem is not null)
        {
            // Resets the item and hides it again after the update is applied.
            _updateTrayMenuItem.Header = "Update now";
            _updateTrayMenuItem.IsVisible = false;
        }
    }

    private void TrayIcon_OnClicked_Settings(object sender, EventArgs e)
    {
        ShowSettingsWindow();
    }

    private void TrayIcon_OnClick_Exit(object sender, EventArgs e)
    {
        // Cleanup runs first, because Environment.Exit ends the process without any further
        // handlers running.
        CleanupBeforeExit();
        Environment.Exit(0);
    }

    private void CleanupBeforeExit()
    {
        // Any failure during teardown is swallowed so the exit always proceeds.
        try
        {
            // Close windows
            ClipboardWindow?.Close();
            SettingsWindow?.Close();

            // Stop timers / stop threads
            _cleanPeriodicService?.StopScheduler();

            // Stop monitoring / unsubscribe from system events
            DeactivateHotkeyListener();
            DeactivatePowerListener();
            if (_permissionInterop is not null)
            {
                _permissionInterop.PermissionChanged -= PermissionInteropOnPermissionChanged;
                // Unsubscribing before stopping keeps a late permission event from restarting the
                // hotkey listener.
                _permissionInterop.StopPermissionMonitoring();
            }

            // Dispose DI
            _services?.Dispose();
        }
        catch
        {
            // ignored
        }
    }
}
