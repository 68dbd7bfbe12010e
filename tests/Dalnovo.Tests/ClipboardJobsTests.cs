using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Dalnovo.Modules.Clipboard.Database;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.Services;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.ViewModels;
using Dalnovo.Modules.Clipboard.Views.Items;
using Dalnovo.Modules.Clipboard.Windows;
using Dalnovo.Modules.Settings.Models;
using Dalnovo.Modules.Settings.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using static Dalnovo.Tests.TestApp;

namespace Dalnovo.Tests;

/// <summary>
/// The clipboard window's jobs, through the program as App joins it.
/// </summary>
public class ClipboardJobsTests
{
    public static ClipboardWindow MainWindow => App.ClipboardWindow!;
    public static ClipboardViewModel ViewModel => (ClipboardViewModel)MainWindow.DataContext!;
    public static ListBox ListBox => MainWindow.GetVisualDescendants().OfType<ListBox>().First();

    /// <summary>
    /// Shows the window with an empty history.
    /// </summary>
    public static void ShowEmpty()
    {
        // Lets a capture of the previous test's clipboard writes land first.
        Settle(400);
        var settingsService = Get<ISettingsService>();
        var settings = settingsService.GetSettings();
        if (settings.HistoryRetentionDays != 30 || !settings.ClipboardToggleShortcutKeys.SequenceEqual(new SettingsData().ClipboardToggleShortcutKeys))
        {
            (settings.HistoryRetentionDays, settings.ClipboardToggleShortcutKeys) = (30, new SettingsData().ClipboardToggleShortcutKeys);
            settingsService.SaveSettings(settings);
            App.DeactivateClipboardToggleHotkey();
            App.ActivateClipboardToggleHotkey();
        }

        Run(Get<IDataCachingService>().CleanupAsync(ignoreCutoffDate: true));
        if (!MainWindow.IsVisible)
        {
            MainWindow.Show();
            Run(MainWindow.AnimateShow());
        }
        Assert.True(PumpUntil(() => MainWindow.IsVisible && Get<IClipboardService>().IsMonitoring));
        ViewModel.LoadItemsCommand.Execute(true);
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 0));
    }

    private static T CaptureFirst<T>(Func<ClipboardItemViewModel, bool> isExpected) where T : ClipboardItemViewModel
    {
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.FirstOrDefault() is { } first && isExpected(first)),
            $"first card: {ViewModel.ClipboardHistory.FirstOrDefault()?.GetType().Name}");
        return Assert.IsType<T>(ViewModel.ClipboardHistory[0]);
    }

    [AvaloniaFact]
    public void StartUp_MigratesDatabase_AndShowsClipboardWindowWithItsViewModel()
    {
        using (var scope = Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ClipboardDbContext>();
            Assert.Empty(context.Database.GetPendingMigrations());
        }

        ShowEmpty();
        Assert.IsType<ClipboardViewModel>(MainWindow.DataContext);
        Assert.NotNull(MainWindow.GetVisualDescendants().OfType<Dalnovo.Modules.Clipboard.Views.ClipboardView>().Single());
    }

    [AvaloniaFact]
    public void Capture_GivesEachContentItsCardAndStoredRow_AndRepeatsMoveToTop()
    {
        ShowEmpty();
        var folder = Directory.CreateTempSubdirectory("capture").FullName;
        string NewFile(string name)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        var png = Path.Combine(folder, "pixel.png");
        File.WriteAllBytes(png, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets-folder-icon.png")));
        var dataUrl = "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(png));
        // A 2x2 bitmap file: its 14-byte file header, a 40-byte info header and 32-bit pixels.
        var bmp = Path.Combine(folder, "pixels.bmp");
        using (var writer = new BinaryWriter(File.Create(bmp)))
        {
            writer.Write("BM"u8);
            foreach (var field in new[] { 70, 0, 54, 40, 2, 2, 32 << 16 | 1, 0, 16, 0, 0, 0, 0 })
                writer.Write(field);
            writer.Write(Enumerable.Range(0, 16).Select(i => (byte)(i * 16)).ToArray());
        }

        var cases = new (string[] Winclip, Type Card, string ContentType)[]
        {
            (["text", "Plain words from another program"], typeof(ClipboardTextItemViewModel), "Text"),
            (["rtf", @"{\rtf1 Rich}", "Rich text"], typeof(ClipboardTextItemViewModel), "Text"),
            (["text", "var x = 1;\nreturn x;"], typeof(ClipboardCodeItemViewModel), "Code"),
            (["text", "48.8584, 2.2945"], typeof(ClipboardCoordsItemViewModel), "Coordinates"),
            (["text", "#ff8800"], typeof(ClipboardHexColorItemViewModel), "Hex Color"),
            (["text", "http://127.0.0.1:9/nothing-here"], typeof(ClipboardUrlItemViewModel), "URL"),
            (["files", NewFile("report.pdf")], typeof(ClipboardDocumentItemViewModel), "Document"),
            (["files", NewFile("song.mp3")], typeof(ClipboardAudioItemViewModel), "Audio"),
            (["files", NewFile("clip.mp4")], typeof(ClipboardVideoItemViewModel), "Video"),
            (["files", NewFile("bundle.zip")], typeof(ClipboardArchiveItemViewModel), "Archive"),
            (["files", png], typeof(ClipboardImageItemViewModel), "Image"),
            (["files", NewFile("a.txt"), NewFile("b.txt")], typeof(ClipboardFilesItemViewModel), "Files"),
            (["files", Directory.CreateTempSubdirectory("folder").FullName], typeof(ClipboardFolderItemViewModel), "Folder"),
            (["image", png], typeof(ClipboardImageItemViewModel), "Image"),
            (["dib", bmp], typeof(ClipboardImageItemViewModel), "Image"),
            (["text", dataUrl], typeof(ClipboardImageItemViewModel), "Image"),
        };

        var dataCaching = Get<IDataCachingService>();
        foreach (var (arguments, card, contentType) in cases)
        {
            var before = ViewModel.ClipboardHistory.Count;
            Winclip(arguments);
            Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == before + 1), string.Join(' ', arguments));
            var first = ViewModel.ClipboardHistory[0];
            Assert.IsType(card, first);
            Assert.Equal(contentType, first.ContentType);
            Assert.NotNull(Run(dataCaching.GetItemByAsync(x => x.Hash == first.Data!.Hash)));
        }

        var image = (ClipboardImageItemViewModel)ViewModel.ClipboardHistory[0];
        Assert.True(image.IsVirtual);
        Assert.True(File.Exists(image.ImagePreview));

        var count = ViewModel.ClipboardHistory.Count;
        Winclip("text", "Plain words from another program");
        var moved = CaptureFirst<ClipboardTextItemViewModel>(x => x.Data is ClipboardTextData { Content: "Plain words from another program" });
        Assert.Equal(count, ViewModel.ClipboardHistory.Count);
        Assert.Equal(count, Run(dataCaching.GetItemsAsync(pageSize: 200)).Items.Count());
        Assert.Equal("Text", moved.ContentType);

        // The card shows the app that copied, the time, the type and its metadata.
        MainWindow.UpdateLayout();
        var view = MainWindow.GetVisualDescendants().OfType<ClipboardItemView>().First(v => v.DataContext == moved);
        var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Plain words from another program", texts);
        Assert.Contains(moved.AppName, texts);
        Assert.Contains("32 characters", texts);

        // A cut-off data URL can't be stored; capture goes on with the next copy.
        Winclip("text", "data:image/png;base64,abc");
        Settle(400);
        Winclip("text", "after a cut-off data URL");
        CaptureFirst<ClipboardTextItemViewModel>(x => x.Data is ClipboardTextData { Content: "after a cut-off data URL" });
    }

    [AvaloniaFact]
    public void History_LoadsNextPageAsTheViewScrolls_AndEscReturnsToStart()
    {
        ShowEmpty();
        var dataCaching = Get<IDataCachingService>();
        var start = DateTime.UtcNow.AddMinutes(-100);
        for (var i = 0; i < 60; i++)
            Run(dataCaching.PersistTextItem(new ClipboardTextData(null, null, null, $"entry {i}", ETextFormat.Unknown, timestamp: start.AddMinutes(i))));

        ViewModel.LoadItemsCommand.Execute(true);
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 50));
        Assert.Equal("entry 59", ((ClipboardTextData)ViewModel.ClipboardHistory[0].Data!).Content);

        // A copy while the first page is shown makes room by dropping the oldest card, which the next page brings back.
        Winclip("text", "copied meanwhile");
        CaptureFirst<ClipboardTextItemViewModel>(x => x.Data is ClipboardTextData { Content: "copied meanwhile" });
        Assert.Equal(50, ViewModel.ClipboardHistory.Count);

        MainWindow.UpdateLayout();
        var scrollViewer = ListBox.FindDescendantOfType<ScrollViewer>()!;
        void ScrollToEnd()
        {
            MainWindow.UpdateLayout();
            scrollViewer.Offset = new Avalonia.Vector(scrollViewer.Extent.Width - scrollViewer.Viewport.Width, 0);
        }
        ScrollToEnd();
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 61));
        Assert.Equal("entry 0", ((ClipboardTextData)ViewModel.ClipboardHistory[^1].Data!).Content);

        ListBox.SelectedIndex = 55;
        ListBox.Focus();
        MainWindow.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 50 && ListBox.SelectedIndex == 0));
        Assert.True(MainWindow.IsVisible);

        ScrollToEnd();
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 61));
        Assert.Equal("entry 0", ((ClipboardTextData)ViewModel.ClipboardHistory[^1].Data!).Content);
    }

    [AvaloniaFact]
    public void Search_FiltersAfterTyping_AndEscClearsIt()
    {
        ShowEmpty();
        var dataCaching = Get<IDataCachingService>();
        var folder = Directory.CreateTempSubdirectory("search").FullName;
        var file = Path.Combine(folder, "Needle-notes.TXT");
        File.WriteAllText(file, "x");
        Run(dataCaching.PersistTextItem(new ClipboardTextData(null, "Editor", null, "a haystack", ETextFormat.Unknown)));
        Run(dataCaching.PersistTextItem(new ClipboardTextData(null, "Editor", null, "the NEEDLE in text", ETextFormat.Unknown)));
        Run(dataCaching.PersistUrlItem(new ClipboardUrlData(null, "Browser", "https://example.com", "Needles and pins", null)));
        Run(dataCaching.PersistFileItem(new ClipboardFileData(null, "Files", [new ClipboardFileInfo("c", false, false, ".TXT", "Needle-notes.TXT", file, 1)])));
        ViewModel.LoadItemsCommand.Execute(true);
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 4));

        var searchBox = MainWindow.GetVisualDescendants().OfType<TextBox>().Single(t => t.Name == "SearchTextBox");
        searchBox.Focus();
        MainWindow.KeyTextInput("needle");
        Assert.Equal("needle", ViewModel.SearchText);
        Settle(200);
        Assert.Equal(4, ViewModel.ClipboardHistory.Count);
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 3));
        Assert.DoesNotContain(ViewModel.ClipboardHistory, x => x.Data is ClipboardTextData { Content: "a haystack" });

        MainWindow.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        Assert.True(string.IsNullOrEmpty(ViewModel.SearchText));
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.Count == 4));
    }

    [AvaloniaFact]
    public void Pick_WithEnter_HidesWindow_AndPutsEntryBackOnClipboard()
    {
        ShowEmpty();
        Winclip("rtf", @"{\rtf1 picked}", "picked text");
        CaptureFirst<ClipboardTextItemViewModel>(x => x.Data is ClipboardTextData { Content: "picked text" });
        Winclip("text", "something newer");
        CaptureFirst<ClipboardTextItemViewModel>(x => x.Data is ClipboardTextData { Content: "something newer" });

        ListBox.SelectedIndex = 1;
        ListBox.Focus();
        MainWindow.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);

        Assert.True(PumpUntil(() => !MainWindow.IsVisible));
        Assert.True(PumpUntil(() => Winclip("show").Contains("text: picked text")));
        Assert.Contains(@"rtf: {\rtf1 picked}", Winclip("show"));

        // With nothing to pick, Enter only hides the window.
        ShowEmpty();
        ListBox.Focus();
        MainWindow.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));
    }

    [AvaloniaFact]
    public void Pick_OfFilesAndImage_PutsThemBack()
    {
        ShowEmpty();
        var file = Path.Combine(Directory.CreateTempSubdirectory("pick").FullName, "kept.txt");
        File.WriteAllText(file, "kept");
        Winclip("files", file);
        CaptureFirst<ClipboardDocumentItemViewModel>(_ => true);
        ViewModel.SelectedItem = ViewModel.ClipboardHistory[0];
        ViewModel.HandlePickCommand.Execute(null);
        Assert.True(PumpUntil(() => Winclip("show").Contains("file: " + file)));

        Winclip("image", Path.Combine(AppContext.BaseDirectory, "Assets-folder-icon.png"));
        CaptureFirst<ClipboardImageItemViewModel>(x => x is ClipboardImageItemViewModel { IsVirtual: true });
        Winclip("text", "replaced");
        CaptureFirst<ClipboardTextItemViewModel>(x => x.Data is ClipboardTextData { Content: "replaced" });
        ViewModel.SelectedItem = ViewModel.ClipboardHistory[1];
        ViewModel.HandlePickCommand.Execute(null);
        Assert.True(PumpUntil(() => Winclip("show").Contains("image: PNG")));
    }

    [AvaloniaFact]
    public void Toggle_ByHotkey_Esc_AndClickOutside()
    {
        ShowEmpty();
        Settle(500);

        Chord("super+shift+v");
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));
        Chord("super+shift+v");
        Assert.True(PumpUntil(() => MainWindow.IsVisible));
        Settle(400);

        ListBox.Focus();
        MainWindow.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));

        Chord("super+shift+v");
        Assert.True(PumpUntil(() => MainWindow.IsVisible));
        Settle(400);
        Settle(300);
        var outside = MainWindow.Position.Y > 600 ? 100 : MainWindow.Position.Y + (int)MainWindow.Height + 50;
        XDoTool($"mousemove 20 {outside} mousedown 1");
        Settle(150);
        XDoTool("mouseup 1");
        Assert.True(PumpUntil(() => !MainWindow.IsVisible));
    }
}
