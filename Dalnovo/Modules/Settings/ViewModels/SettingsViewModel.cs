/*
 * Backs the settings window: it loads stored settings once in the constructor, mirrors them into
 * observable properties, and writes each change straight back through the settings service. Change
 * callbacks update the shared settings object, save all of it, and sometimes act on the system
 * (autorun, window position). Update handling runs in order: check, then download, then apply,
 * with each step gated on the flag the step before it sets. Shortcut recording collects keys from
 * outside calls between start and stop, and turns the global toggle hotkey off while it runs. News
 * and the email waitlist use HTTP and set their results on the UI thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Dalnovo.Common;
using Dalnovo.Common.Extensions;
using Dalnovo.Common.Interops;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.Windows;
using Dalnovo.Modules.Settings.Models;
using Dalnovo.Modules.Settings.Services;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Reflection;
using Newtonsoft.Json;
using System.Text;
using Velopack;
using SharpHook.Data;

namespace Dalnovo.Modules.Settings.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
	public string BitcoinAddress => "bc1qexampleaddress0000000000000000000000000";
	public string EthereumAddress => "0x0000000000000000000000000000000000000000";
	private readonly ISettingsService _settingsService;
	private readonly IUpdateService _updateService;
	private readonly IStartupInterop _startupInterop;
	private readonly IFileCachingService _fileCachingService;
	private readonly IDataCachingService _dataCachingService;
	/// <summary>
	/// The one settings instance for this view model; every change callback updates a field on it
	/// and saves the whole object.
	/// </summary>
	private readonly SettingsData _settings;
	/// <summary>
	/// Kept from the last successful update check so DownloadUpdate can reuse it instead of
	/// checking again.
	/// </summary>
	private UpdateInfo? _updateInfo;
	public bool IsVelopackAvailable { get; set; } = true;

	[ObservableProperty]
	private bool _isGeneralContentVisible = true;

	[ObservableProperty]
	private bool _isDonateContentVisible;

	[ObservableProperty]
	private bool _isNewsContentVisible;

	[ObservableProperty]
	private string? _newsMarkdownText;


	/// <summary>
	/// Only switches autorun on or off through the interop; this setting is not written to the
	/// settings object.
	/// </summary>
	partial void OnLaunchAtStartupChanged(bool value)
	{
		if (value)
			_startupInterop.AutorunOnStartupEnable();
		else
			_startupInterop.AutorunOnStartupDisable();
	}

	partial void OnAlwaysCheckForUpdatesChanged(bool value)
	{
		_settings.AlwaysCheckForUpdates = value;
		_settingsService.SaveSettings(_settings);
	}

	partial void OnAlwaysDownloadUpdatesChanged(bool value)
	{
		_settings.AlwaysDownloadUpdates = value;
		_settingsService.SaveSettings(_settings);
	}

	[ObservableProperty]
	private bool _launchAtStartup;

	[ObservableProperty]
	private bool _alwaysCheckForUpdates;

	[ObservableProperty]
	private bool _alwaysDownloadUpdates;

	[ObservableProperty]
	private string _currentVersion;

	[ObservableProperty]
	private bool _isUpdateAvailable;

	[ObservableProperty]
	private string? _updateVersion;

	[ObservableProperty]
	private string? _updateNotesMarkdown;

	[ObservableProperty]
	private bool _isUpdateDownloaded;

	/// <summary>
	/// Label text is shown in the combo box; the selected entry's Position is what gets stored and
	/// applied.
	/// </summary>
	public ObservableCollection<ComboBoxPosition> WindowPositions { get; } =
	[
		new(WindowPositionMode.Bottom, "Bottom"),
		new(WindowPositionMode.Top, "Top"),
	];

	[ObservableProperty]
	private ComboBoxPosition _selectedWindowPosition;

	/// <summary>
	/// Durations are in days and stored as is, so picking "1 Month" saves 30; "Forever" stores -1.
	/// </summary>
	public ObservableCollection<ComboBoxHistory> HistoryDurations { get; } =
	[
		new(7, "1 Week"),
		new(14, "2 Weeks"),
		new(30, "1 Month"),
		new(90, "3 Months"),
		new(180, "6 Months"),
		new(365, "1 Year"),
		new(-1, "Forever"),
	];

	[ObservableProperty]
	private ComboBoxHistory _selectedHistoryDuration;

	/// <summary>
	/// Saves the mode and also moves the open clipboard window right away.
	/// </summary>
	partial void OnSelectedWindowPositionChanged(ComboBoxPosition value)
	{
		_settings.ClipboardWindowPosition = value.Position;
		_settingsService.SaveSettings(_settings);
		App.ClipboardWindow.SetPositionMode(value.Position);
	}

	partial void OnSelectedHistoryDurationChanged(ComboBoxHistory value)
	{
		_settings.HistoryRetentionDays = value.Duration;
		_settingsService.SaveSettings(_settings);
	}

	public SettingsViewModel(ISettingsService settingsService, IUpdateService updateService, IStartupInterop startupInterop, IFileCachingService fileCachingService, IDataCachingService dataCachingService)
	{
		_settingsService = settingsService;
		_updateService = updateService;
		_startupInterop = startupInterop;
		_fileCachingService = fileCachingService;
		_dataCachingService = dataCachingService;

		// The constructor sets backing fields directly, so the generated change callbacks do not
		// fire here and nothing is saved or toggled during construction.
		_settings = settingsService.GetSettings();

		_launchAtStartup = startupInterop.IsAutorunEnabled();
		_alwaysCheckForUpdates = _settings.AlwaysCheckForUpdates;
		_alwaysDownloadUpdates = _settings.AlwaysDownloadUpdates;

		// First throws if the stored value matches no list entry, e.g. a retention of 60 days;
		// only the listed values load.
		var windowPosition = WindowPositions.First(x => x.Position == _settings.ClipboardWindowPosition);
		_selectedWindowPosition = new ComboBoxPosition(windowPosition.Position, windowPosition.Text);

		var historyDuration = HistoryDurations.First(x => x.Duration == _settings.HistoryRetentionDays);
		_selectedHistoryDuration = new ComboBoxHistory(historyDuration.Duration, historyDuration.Text);

		// Falls back to "Unknown" when the assembly has no version.
		_currentVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown";

		UpdateShortcutDisplay();
		LoadNewsAsync().ConfigureAwait(true);
	}

	private async Task LoadNewsAsync()
	{
		try
		{
			using var client = new HttpClient();
			// An environment variable replaces the default news address when it is set.
			var response = await client.GetStringAsync(Environment.GetEnvironmentVariable("DALNOVO_NEWS_URL") ?? "https://storage.example/app/desktop-news.md");

			// The markdown is set on the UI thread because the bound property drives the view.
			await Dispatcher.UIThread.InvokeAsync(() =>
			{
				NewsMarkdownText = response;
			});
		}
		catch
		{
			// Any failure, network or otherwise, shows a fixed message in place of the news.
			await Dispatcher.UIThread.InvokeAsync(() =>
			{
				NewsMarkdownText = "Failed to load news :(";
			});
		}
	}

	/// <summary>
	/// The three Show commands leave exactly one content panel visible.
	/// </summary>
	[RelayCommand]
	private void ShowGeneral()
	{
		IsGeneralContentVisible = true;
		IsNewsContentVisible = false;
		IsDonateContentVisible = false;
	}

	[RelayCommand]
	private void ShowDonate()
	{
		IsGeneralContentVisible = false;
		IsNewsContentVisible = false;
		IsDonateContentVisible = true;
	}

	[RelayCommand]
	private void ShowNews()
	{
		IsGeneralContentVisible = false;
		IsNewsContentVisible = true;
		IsDonateContentVisible = false;
	}

	[ObservableProperty]
	private string _emailSubscription = string.Empty;

	[ObservableProperty]
	private string? _subscriptionStatus;

	[ObservableProperty]
	private bool _isSubscribing;

	[RelayCommand]
	private async Task SubscribeEmail()
	{
		// The check only needs a non-blank value containing '@', so "a@" passes; failing input
		// shows a message that clears after five seconds.
		if (string.IsNullOrWhiteSpace(EmailSubscription) || !EmailSubscription.Contains('@'))
		{
			SubscriptionStatus = "Please enter a valid email address";
			await Task.Delay(5000);
			await Dispatcher.UIThread.InvokeAsync(() => SubscriptionStatus = null);
			return;
		}

		try
		{
			IsSubscribing = true;
			SubscriptionStatus = "Subscribing...";

			using var client = new HttpClient();
			var content = new StringContent(
				JsonConvert.SerializeObject(new { email = EmailSubscription }),
				Encoding.UTF8,
				"application/json");

			var response = await client.PostAsync(Environment.GetEnvironmentVariable("DALNOVO_WAITLIST_URL") ?? "https://app.example/api/waitlist", content);
			var result = JsonConvert.DeserializeObject<WaitlistResponse>(await response.Content.ReadAsStringAsync());

			// Success needs both a success status code and a parsed body with Success set to true;
			// otherwise the server's Error text or a generic message is shown.
			if (response.IsSuccessStatusCode && result?.Success == true)
			{
				SubscriptionStatus = result.Message ?? "Thank you for subscribing!";
				EmailSubscription = string.Empty;
			}
			else
			{
				SubscriptionStatus = result?.Error ?? "Failed to subscribe. Please try again later.";
			}
		}
		catch
		{
			SubscriptionStatus = "An error occurred";
		}
		finally
		{
			// Runs on success and failure alike: the busy flag drops at once and the status
			// message clears five seconds later.
			IsSubscribing = false;

			await Task.Delay(5000);
			await Dispatcher.UIThread.InvokeAsync(() =>
			{
				if (SubscriptionStatus != null)
					SubscriptionStatus = null;
			});
		}
	}

	[RelayCommand]
	private async Task CleanHistory()
	{
		// Data cache cleanup runs first, then file cache cleanup; each waits for the one before.
		await _dataCachingService.CleanupAsync(true);
		await _fileCachingService.CleanupCacheAsync(true);
	}

	[RelayCommand]
	private async Task CheckForUpdate()
	{
		try
		{
			// A null result means no update, which clears every update field, including the
			// downloaded flag.
			_updateInfo = await _updateService.CheckForUpdatesAsync();

			if (_updateInfo != null)
			{
				IsUpdateAvailable = true;
				UpdateVersion = _updateInfo.TargetFullRelease.Version.ToString();
				UpdateNotesMarkdown = _updateInfo.TargetFullRelease.NotesMarkdown ??
					"## 📦 Update Ready\nThis update includes performance improvements, bug fixes, and security enhancements.\n**Update now** for the best experience.\n";

				// With auto-download on, the download starts right after a found update, within
				// the same command.
				if (_settings.AlwaysDownloadUpdates)
					await DownloadUpdate();
			}
			else
			{
				IsUpdateAvailable = false;
				UpdateVersion = string.Empty;
				UpdateNotesMarkdown = string.Empty;
				IsUpdateDownloaded = false;
			}
		}
		catch (Exception )
		{
		}
	}

	[RelayCommand]
	private async Task OpenPayPalDonation()
	{
		// Opens the donation page only under the classic desktop lifetime with a main window and a
		// launcher; if any is missing it returns without doing anything.
		if (App.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
			return;

		var mainWindow = desktop.MainWindow;
		if (mainWindow is null)
			return;

		var topLevel = TopLevel.GetTopLevel(mainWindow);
		if (topLevel?.Launcher is null)
			return;

		await topLevel.Launcher.LaunchUriAsync(new Uri("https://www.paypal.com/donate/?hosted_button_id=YOUR_BUTTON_ID"));
	}

	[RelayCommand]
	private async Task DownloadUpdate()
	{
		if (!IsUpdateAvailable)
			return;

		// Uses the cached check result, or checks again if none is cached; no update means no
		// download.
		var updateInfo = _updateInfo ?? await _updateService.CheckForUpdatesAsync();
		if (updateInfo is null)
			return;

		await _updateService.DownloadUpdateAsync(updateInfo, (progress) =>
		{
			// IsUpdateDownloaded is set only once progress reaches 100, and that flag is what
			// ApplyUpdate needs.
			if (progress >= 100)
				IsUpdateDownloaded = true;
		});
	}

	[RelayCommand]
	private void ApplyUpdate()
	{
		if (!IsUpdateDownloaded)
			return;

		_updateService.ApplyUpdate();
	}

	[ObservableProperty]
	private bool _isRecordingShortcut;

	[ObservableProperty]
	private string _shortcutDisplay = "";

	[ObservableProperty]
	private string _recordShortcutButtonText = "Set Shortcut";

	[ObservableProperty]
	private List<KeyCode> _newShortcutKeys = [];
	/// <summary>
	/// Keys held down right now, unlike NewShortcutKeys, which keeps every key pressed during the
	/// recording in first-press order.
	/// </summary>
	private readonly HashSet<KeyCode> _pressedKeys = [];

	private void UpdateShortcutDisplay()
	{
		// An empty key array shows "Not set".
		ShortcutDisplay = _settings.ClipboardToggleShortcutKeys.Length > 0 ? 
			KeyExtensions.FormatKeyCombo(_settings.ClipboardToggleShortcutKeys) : 
			"Not set";
	}

	[RelayCommand]
	private void StartRecordingShortcut()
	{
		// The same command starts recording and, pressed again, stops it.
		if (IsRecordingShortcut)
		{
			StopRecordingShortcut();
			return;
		}

		// The toggle hotkey stays off until recording ends through SaveShortcut or
		// StopRecordingShortcut.
		App.DeactivateClipboardToggleHotkey();
		IsRecordingShortcut = true;
		RecordShortcutButtonText = "Waiting for you to press keys...";
		NewShortcutKeys.Clear();
		_pressedKeys.Clear();
	}

	public void AddKeyToShortcut(KeyCode keyCode)
	{
		if (!IsRecordingShortcut)
			return;

		// Pressing Ctrl, Alt, V gives [Ctrl, Alt, V] and the button shows the formatted combo; a
		// repeated key is tracked as held but not added twice.
		_pressedKeys.Add(keyCode);
		if (!NewShortcutKeys.Contains(keyCode))
			NewShortcutKeys.Add(keyCode);
		RecordShortcutButtonText = KeyExtensions.FormatKeyCombo(NewShortcutKeys.ToArray());
	}

	public void RemoveKeyFromShortcut(KeyCode keyCode)
	{
		if (!IsRecordingShortcut)
			return;

		_pressedKeys.Remove(keyCode);

		// Saving happens when the last held key is released; releasing V, then Alt, then Ctrl
		// saves on the Ctrl release.
		if (_pressedKeys.Count == 0 && NewShortcutKeys.Count > 0)
		{
			SaveShortcut();
			App.ActivateClipboardToggleHotkey();
		}
	}

	private void SaveShortcut()
	{
		if (NewShortcutKeys.Count == 0)
			return;

		// Copied to an array before the list is cleared below, so the saved keys are not emptied
		// with it.
		_settings.ClipboardToggleShortcutKeys = NewShortcutKeys.ToArray();
		_settingsService.SaveSettings(_settings);
		UpdateShortcutDisplay();
		IsRecordingShortcut = false;
		RecordShortcutButtonText = "Set Shortcut";
		NewShortcutKeys.Clear();
		_pressedKeys.Clear();
	}

	[RelayCommand]
	public void StopRecordingShortcut()
	{
		if (!IsRecordingShortcut)
			return;

		// Stopping with keys recorded saves them as the shortcut; with none it cancels and leaves
		// the old shortcut in place.
		if (NewShortcutKeys.Count > 0)
			SaveShortcut();
		else
		{
			IsRecordingShortcut = false;
			RecordShortcutButtonText = "Set Shortcut";
			NewShortcutKeys.Clear();
			_pressedKeys.Clear();
		}

		// Runs in both branches, so the hotkey comes back on however recording ends.
		App.ActivateClipboardToggleHotkey();
	}

	[RelayCommand]
	private void ResetShortcutToDefault()
	{
		// The hotkey is off while the stored keys change and is switched back on after the default
		// is saved.
		App.DeactivateClipboardToggleHotkey();
		_settings.ClipboardToggleShortcutKeys = [
			KeyCode.VcLeftControl, 
			KeyCode.VcLeftAlt, 
			KeyCode.VcV /* Ctrl+Alt+V */ 
		];
		_settingsService.SaveSettings(_settings);
		UpdateShortcutDisplay();
		App.ActivateClipboardToggleHotkey();
	}
}
