using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media.Imaging;
using Dalnovo.Modules.Clipboard.ViewModels;
using Dalnovo.Modules.Settings.ViewModels;
using Dalnovo.StandIn;
using Microsoft.AspNetCore.Builder;
using static Dalnovo.Tests.ClipboardJobsTests;
using static Dalnovo.Tests.TestApp;

namespace Dalnovo.Tests;

/// <summary>
/// The jobs that reach the program's servers, here the stand-in server on 127.0.0.1, and the update feed.
/// </summary>
public class ServerJobsTests
{
    private static (WebApplication Server, string Address) StartServer(params string[] settings)
    {
        var address = $"http://127.0.0.1:{LocalHttpServer.FreePort()}";
        var server = StandInServer.Create(["--urls", address, .. settings]);
        Run(server.StartAsync());
        return (server, address);
    }

    [AvaloniaFact]
    public void NewsTab_ShowsTheServersText_AndAFailureMessageWhenItIsDown()
    {
        var news = Path.GetTempFileName();
        File.WriteAllText(news, "# Fresh news");
        var (server, address) = StartServer("--news", news);
        Environment.SetEnvironmentVariable("DALNOVO_NEWS_URL", address + "/app/desktop-news.md");

        App.ShowSettingsWindow();
        var window = App.SettingsWindow!;
        var viewModel = (SettingsViewModel)window.DataContext!;
        window.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == "NewsButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(viewModel.IsNewsContentVisible);
        Assert.True(PumpUntil(() => window.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == "# Fresh news" && t.IsEffectivelyVisible)));
        window.Close();

        Run(server.StopAsync());
        var offline = Get<SettingsViewModel>();
        Assert.True(PumpUntil(() => offline.NewsMarkdownText == "Failed to load news :(", 10000));
    }

    [AvaloniaFact]
    public void Waitlist_SubscribesOnce_ShowsTheServersError_AndRefusesAnAddressWithoutAt()
    {
        var (server, address) = StartServer();
        Environment.SetEnvironmentVariable("DALNOVO_WAITLIST_URL", address + "/api/waitlist");
        var viewModel = Get<SettingsViewModel>();

        void Subscribe(string email, string expectedStatus)
        {
            viewModel.EmailSubscription = email;
            var task = viewModel.SubscribeEmailCommand.ExecuteAsync(null);
            Assert.True(PumpUntil(() => viewModel.SubscriptionStatus == expectedStatus), viewModel.SubscriptionStatus);
            Assert.True(PumpUntil(() => task.IsCompleted, 8000));
            Assert.Null(viewModel.SubscriptionStatus);
        }

        Subscribe("me@example.com", "me@example.com is on the waitlist. Thank you!");
        Assert.Equal(string.Empty, viewModel.EmailSubscription);
        Subscribe("ME@example.com", "This email is already on the waitlist.");
        Assert.Equal("ME@example.com", viewModel.EmailSubscription);

        // With the server gone, a request would end in "An error occurred": the view model sends none.
        Run(server.StopAsync());
        Subscribe("not-an-address", "Please enter a valid email address");
    }

    [AvaloniaFact]
    public void CopiedUrl_GetsTitleDescriptionAndPreview_FromThePageImageOrTheScreenshotApi()
    {
        var (server, address) = StartServer();
        Environment.SetEnvironmentVariable("DALNOVO_API_URL", address + "/v1");
        var image = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets-folder-icon.png"));
        using var site = new LocalHttpServer()
            .Add("/article", "<html><head><title>Article</title><meta name=\"description\" content=\"About things\">" +
                             "<meta property=\"og:image\" content=\"/cover.png\"></head></html>")
            .Add("/cover.png", image, "image/png")
            .Add("/plain", "<html><head><title>Plain page</title></head></html>");
        ShowEmpty();

        Winclip("text", site.BaseAddress + "/article");
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.FirstOrDefault() is ClipboardUrlItemViewModel { ImagePreview: not null }));
        var card = (ClipboardUrlItemViewModel)ViewModel.ClipboardHistory[0];
        Assert.Equal(("Article", "About things"), (card.Title, card.Description));
        Assert.Equal(image, File.ReadAllBytes(card.ImagePreview!));

        Winclip("text", site.BaseAddress + "/plain");
        Assert.True(PumpUntil(() => ViewModel.ClipboardHistory.FirstOrDefault() is ClipboardUrlItemViewModel { Title: "Plain page", ImagePreview: not null }));
        using var screenshot = new Bitmap(((ClipboardUrlItemViewModel)ViewModel.ClipboardHistory[0]).ImagePreview!);
        Assert.Equal(new PixelSize(320, 200), screenshot.PixelSize);
        Run(server.StopAsync());
    }

    [AvaloniaFact]
    public void Update_FoundInTheLocalFeed_DownloadsTo100_AndShowsInTrayAndSettings()
    {
        var trayItem = (NativeMenuItem)TrayIcon.GetIcons(Application.Current!)!.Single().Menu!.Items[2];
        Assert.True(PumpUntil(() => trayItem.IsVisible, 10000));
        Assert.Equal("Update to v2.0.0", trayItem.Header);

        // Settings checks and downloads again into an empty packages folder: it shows the update once the
        // download reports 100.
        File.Delete(Path.Combine(TestEnvironment.PackagesDir, "Dalnovo-2.0.0-full.nupkg"));
        var viewModel = Get<SettingsViewModel>();
        viewModel.CheckForUpdateCommand.Execute(null);
        Assert.True(PumpUntil(() => viewModel.IsUpdateDownloaded));
        Assert.True(viewModel.IsUpdateAvailable);
        Assert.Equal(("2.0.0", "Faster search."), (viewModel.UpdateVersion, viewModel.UpdateNotesMarkdown));
        Assert.True(File.Exists(Path.Combine(TestEnvironment.PackagesDir, "Dalnovo-2.0.0-full.nupkg")));
    }
}
