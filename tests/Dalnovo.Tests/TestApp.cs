using System.Diagnostics;
using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Dalnovo.Modules.Clipboard.Services;
using Dalnovo.Windows.Modules.Clipboard;
using Microsoft.Extensions.DependencyInjection;
using Velopack;
using Velopack.Locators;

[assembly: AvaloniaTestApplication(typeof(Dalnovo.Tests.TestApp))]
// One App for the whole run, as in the program: its services and listeners are process-wide.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Dalnovo.Tests;

/// <summary>
/// The program as its Windows head starts it (its clipboard service in the shared collection, App with a
/// desktop lifetime), on Avalonia's headless platform; the Windows API stand-in serves the DllImports.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // The installer's part: Velopack is told that version 1.0.0 is installed.
        VelopackApp.Build().SetLocator(new TestVelopackLocator("Dalnovo", "1.0.0", TestEnvironment.PackagesDir, null)).Run();
        Composition.ServiceCollection.AddSingleton<IClipboardService, WindowsClipboardService>();
        var builder = AppBuilder.Configure<App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
        // The headless session sets the app up without a lifetime; App runs as under the desktop lifetime.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(builder, new ClassicDesktopStyleApplicationLifetime());
        return builder;
    }

    public static IServiceProvider Services =>
        (IServiceProvider)typeof(App).GetField("_services", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    public static T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Runs the Windows API stand-in's winclip command, as another program would, and gives its output.
    /// </summary>
    public static string Winclip(params string[] arguments)
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "stubs/winapi/bin/winclip")))
            directory = directory.Parent;
        var start = new ProcessStartInfo(Path.Combine(directory.FullName, "stubs/winapi/bin/winclip"))
            { RedirectStandardOutput = true, UseShellExecute = false };
        arguments.ToList().ForEach(start.ArgumentList.Add);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    public static void XDoTool(string arguments) =>
        Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false })!.WaitForExit();

    /// <summary>
    /// Presses the keys together for a moment, as a user does (the hook stand-in polls the key state).
    /// </summary>
    public static void Chord(string keys)
    {
        XDoTool($"keydown {keys}");
        Settle(300);
        XDoTool($"keyup {keys}");
    }

    public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > milliseconds) return false;
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
        return true;
    }

    public static void Settle(int milliseconds = 300) => PumpUntil(() => false, milliseconds);

    /// <summary>
    /// Waits for a task while the UI thread keeps running, since the program's awaits come back to it.
    /// </summary>
    public static T Run<T>(Task<T> task)
    {
        Assert.True(PumpUntil(() => task.IsCompleted, 10000));
        return task.GetAwaiter().GetResult();
    }

    public static void Run(Task task) => Run(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return 0; }));
}
