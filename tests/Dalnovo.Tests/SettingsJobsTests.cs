using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Dalnovo.Common.Services;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.Windows;
using Dalnovo.Modules.Settings.Services;
using Dalnovo.Modules.Settings.ViewModels;
using Dalnovo.Modules.Settings.Windows;
using SharpHook.Data;
using static Dalnovo.Tests.ClipboardJobsTests;
using static Dalnovo.Tests.TestApp;

namespace Dalnovo.Tests;

/// <summary>
/// Settings, permission, power, cache scheduler and tray jobs, through the program as App joins it.
/// </summary>
public class SettingsJobsTests
{
    private static void AddEntry(string text, int daysAgo) =>
        Run(Get<IDataCachingService>().PersistTextItem(new ClipboardTextData(null, null, null, text, ETextFormat.Unknown,
            timestamp: DateTime.UtcNow.AddDays(-daysAgo))));

    [AvaloniaFact]
    public void WindowPosition_MovesTheClipboardWindow_AndIsSaved()
    {
        ShowEmpty();
        var viewModel = Get<SettingsViewModel>();
        var screen = MainWindow.Screens.Primary!.Bounds;

        viewModel.SelectedWindowPosition = viewModel.WindowPositions.Single(x => x.Position == WindowPositionMode.Top);
        Assert.Equal(screen.Y, MainWindow.Position.Y);
        Assert.Equal(WindowPositionMode.Top, new SettingsService().GetSettings().ClipboardWindowPosition);

        viewModel.SelectedWindowPosition = viewModel.WindowPositions.Single(x => x.Position == WindowPositionMode.Bottom);
        Assert.Equal(screen.Height - 500, MainWindow.Position.Y);
        Assert.Equal(WindowPositionMode.Bottom, new SettingsService().GetSettings().ClipboardWindowPosition);
    }

    [AvaloniaFact]
    public void Retention_HidesOlderEntries_AndCleanHistoryRemovesRowsAndFiles()
    {
        ShowEmpty();
        AddEntry("ten days old", 10);
        AddEntry("today", 0);
        var viewModel = Get<SettingsViewModel>();

        viewModel.SelectedHistoryDuration = viewModel.HistoryDurations.Single(x => x.Duration == 7);
        Assert.Equal(7, new SettingsService().GetSettings().HistoryRetentionDays);
        ViewModel.LoadItemsCommand.Execute(true);
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 1));

        viewModel.SelectedHistoryDuration = viewModel.HistoryDurations.Single(x => x.Duration == -1);
        Assert.Equal(0, Run(Get<IDataCachingService>().CleanupAsync()));
        ViewModel.LoadItemsCommand.Execute(true);
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 2));

        viewModel.SelectedHistoryDuration = viewModel.HistoryDurations.Single(x => x.Duration == 30);
        Run(Get<IFileCachingService>().CacheBytesAsync("cleaned", "a.bin", [1]));
        viewModel.CleanHistoryCommand.Execute(null);
        Assert.True(PumpUntil(() => Run(Get<IDataCachingService>().GetItemsAsync()).Items.Count() == 0));
        Assert.True(PumpUntil(() => !Directory.Exists(Path.Combine(Cache.GetFileCachePath(), "cleaned"))));
    }

    [AvaloniaFact]
    public void Shortcut_RecordedFromHeldKeys_IsSavedAndReRegistered_AndResetRestoresDefault()
    {
        ShowEmpty();
        App.ShowSettingsWindow();
        var settingsWindow = App.SettingsWindow!;
        var viewModel = (SettingsViewModel)settingsWindow.DataContext!;
        settingsWindow.UpdateLayout();
        var record = settingsWindow.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == "RecordShortcutButton");
        var center = record.TranslatePoint(new Point(record.Bounds.Width / 2, record.Bounds.Height / 2), settingsWindow)!.Value;
        settingsWindow.MouseDown(center, Avalonia.Input.MouseButton.Left);
        settingsWindow.MouseUp(center, Avalonia.Input.MouseButton.Left);
        Assert.True(viewModel.IsRecordingShortcut);
        Assert.True(record.IsFocused);

        settingsWindow.KeyPressQwerty(PhysicalKey.ControlLeft, RawInputModifiers.None);
        settingsWindow.KeyPressQwerty(PhysicalKey.B, RawInputModifiers.Control);
        Assert.Equal("Ctrl + B", viewModel.RecordShortcutButtonText);
        settingsWindow.KeyReleaseQwerty(PhysicalKey.B, RawInputModifiers.Control);
        Assert.True(viewModel.IsRecordingShortcut);
        settingsWindow.KeyReleaseQwerty(PhysicalKey.ControlLeft, RawInputModifiers.None);

        Assert.False(viewModel.IsRecordingShortcut);
        Assert.Equal("Ctrl + B", viewModel.ShortcutDisplay);
        Assert.Equal([KeyCode.VcLeftControl, KeyCode.VcB], new SettingsService().GetSettings().ClipboardToggleShortcutKeys);
        Chord("ctrl+b");
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));
        Chord("ctrl+b");
        Assert.True(PumpUntil(() => MainWindow.IsVisible));
        Settle(400);

        viewModel.ResetShortcutToDefaultCommand.Execute(null);
        Assert.Equal("Ctrl + Alt + V", viewModel.ShortcutDisplay);
        Assert.Equal([KeyCode.VcLeftControl, KeyCode.VcLeftAlt, KeyCode.VcV], new SettingsService().GetSettings().ClipboardToggleShortcutKeys);
        Chord("ctrl+alt+v");
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));

        settingsWindow.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == "MinimizeButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Minimized, settingsWindow.WindowState);
        settingsWindow.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == "CloseButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Null(App.SettingsWindow);
    }

    [AvaloniaFact]
    public void Donate_CopiesTheAddressWithFeedback()
    {
        App.ShowSettingsWindow();
        var window = App.SettingsWindow!;
        var viewModel = (SettingsViewModel)window.DataContext!;
        Button Named(string name) => window.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == name);

        Named("DonateButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(viewModel.IsDonateContentVisible);
        var ethereum = Named("EthereumButton");
        Assert.Equal(viewModel.EthereumAddress, ((TextBlock)ethereum.Content!).Text);

        ethereum.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(PumpUntil(() => ethereum.Content is TextBlock { Text: "✓ Copied" }));
        Assert.Equal(viewModel.EthereumAddress, Run(window.Clipboard!.GetTextAsync()));
        // A second click during the feedback still ends with the address shown.
        ethereum.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Settle(2500);
        Assert.True(PumpUntil(() => ethereum.Content is TextBlock text && text.Text == viewModel.EthereumAddress, 4000));
        window.Close();
    }

    [AvaloniaFact]
    public void LaunchAtStartup_WritesAndRemovesTheRunValue()
    {
        var runValue = Path.Combine(Environment.GetEnvironmentVariable("WINAPI_STUB_DIR")!,
            "registry/HKEY_CURRENT_USER/Software/Microsoft/Windows/CurrentVersion/Run/Dalnovo");

        Get<SettingsViewModel>().LaunchAtStartup = true;
        Assert.True(File.Exists(runValue));
        Assert.Contains(Environment.ProcessPath!, System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(runValue)[4..]));
        Assert.True(Get<SettingsViewModel>().LaunchAtStartup);

        Get<SettingsViewModel>().LaunchAtStartup = false;
        Assert.False(File.Exists(runValue));
        Assert.False(Get<SettingsViewModel>().LaunchAtStartup);
    }

    [AvaloniaFact]
    public void PermissionWindow_FromDI_ClosesOnContinue_AndIsNotShownWhenGranted()
    {
        App.ShowPermissionsWindow();
        Assert.Null(App.PermissionWindow);

        var window = Get<PermissionWindow>();
        var closed = false;
        window.Closed += (_, _) => closed = true;
        window.Show();
        window.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == "ContinueButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(closed);
    }

    [AvaloniaFact]
    public void Suspend_StopsTheHotkey_AndResumeStartsItAgain()
    {
        ShowEmpty();
        var hook = Get<IGlobalHookService>();
        Winclip("suspend");
        Assert.True(PumpUntil(() => !hook.IsRunning));
        Chord("super+shift+v");
        Settle(500);
        Assert.True(MainWindow.IsVisible);

        Winclip("resume");
        Settle(1000);
        Assert.False(hook.IsRunning);
        Assert.True(PumpUntil(() => hook.IsRunning));
        Settle(200);
        Chord("super+shift+v");
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));
    }

    [AvaloniaFact]
    public void CacheScheduler_DeletesRowsPastRetention()
    {
        ShowEmpty();
        var scheduler = Get<ICacheCleanPeriodicService>();
        scheduler.StopScheduler();
        AddEntry("forty days old", 40);
        AddEntry("recent", 1);

        // The clean runs on its own thread over the program's shared database context: it is left alone meanwhile.
        scheduler.StartScheduler();
        Settle(1500);
        Assert.Null(Run(Get<IDataCachingService>().GetItemByAsync(x => x.Text == "forty days old")));
        Assert.NotNull(Run(Get<IDataCachingService>().GetItemByAsync(x => x.Text == "recent")));
    }

    [AvaloniaFact]
    public void TrayItems_ToggleClipboard_AndOpenSettings()
    {
        ShowEmpty();
        var menu = TrayIcon.GetIcons(Application.Current!)!.Single().Menu!.Items.OfType<NativeMenuItem>().ToList();
        void Raise(string header) => ((INativeMenuItemExporterEventsImplBridge)menu.Single(x => x.Header == header)).RaiseClicked();

        Raise("Clipboard");
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));
        Raise("Clipboard");
        Assert.True(PumpUntil(() => MainWindow.IsVisible));
        Settle(400);

        Raise("Settings");
        Assert.True(App.SettingsWindow!.IsVisible);
        App.SettingsWindow.Close();
    }
}
