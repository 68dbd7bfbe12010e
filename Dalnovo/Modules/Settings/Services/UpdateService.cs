/*
 * Wraps the Velopack update manager to check for, download and apply updates from a feed address
 * that an environment variable can override. The static constructor sets the platform and
 * architecture tags first, and the instance constructor builds the channel name from them.
 */
using System.Runtime.InteropServices;
using Velopack;

namespace Dalnovo.Modules.Settings.Services;

public class UpdateService : IUpdateService
{
    private static readonly string Platform;
    private static readonly string Arch;

    private readonly UpdateManager _updateManager;

    public UpdateService()
    {
        // For example, Windows on x64 gives the channel stable-win-x64; an unrecognized OS or
        // architecture leaves its part of the name empty.
        _updateManager = new UpdateManager(
            Environment.GetEnvironmentVariable("DALNOVO_UPDATES_URL") ?? "https://updates.example/releases",
            new UpdateOptions { ExplicitChannel = $"stable-{Platform}-{Arch}" }
        );
    }

    public async Task<UpdateInfo?> CheckForUpdatesAsync()
    {
        return await _updateManager.CheckForUpdatesAsync();
    }

    public async Task DownloadUpdateAsync(
        UpdateInfo update,
        Action<int>? progressAction = null,
        CancellationToken cancellationToken = default
    )
    {
        await _updateManager.DownloadUpdatesAsync(update, progressAction, cancellationToken);
    }

    public void ApplyUpdate()
    {
        _updateManager.ApplyUpdatesAndRestart(null);
    }

    static UpdateService()
    {
        // The checks run in order, Windows, then macOS, then Linux, and the first match sets the
        // tag.
        Platform = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? "win"
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? "osx"
                : RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
                    ? "linux"
                    : string.Empty;

        Arch = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.Arm64 => "arm64",
            Architecture.X64 => "x64",
            Architecture.X86 => "x86",
            _ => string.Empty
        };
    }
}
