using Avalonia;
using Dalnovo.Modules.Clipboard.Services;
using Dalnovo.Windows.Modules.Clipboard;
using Microsoft.Extensions.DependencyInjection;
using Velopack;

namespace Dalnovo.Windows;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack handles its install, update and uninstall hooks here, before anything else starts.
        VelopackApp.Build().Run();

        // Platform services go into the shared collection that App builds its provider from.
        Composition.ServiceCollection.AddSingleton<IClipboardService, WindowsClipboardService>();

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
