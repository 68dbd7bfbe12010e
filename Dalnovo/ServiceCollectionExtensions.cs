/*
 * Registers every service the application resolves: a Serilog console logger bridged into
 * Microsoft logging, a SQLite-backed Entity Framework context per scope, singleton services and
 * Windows interops, and transient windows, views and view models. Startup calls the three methods
 * in order on the shared collection before building the provider. Singletons give one shared
 * instance per provider, while transient types give a new instance on each resolve.
 */
using System;
using Dalnovo.Common.Interops;
using Dalnovo.Common.Interops.WindowsInterops;
using Dalnovo.Common.Services;
using Dalnovo.Modules.Clipboard.Database;
using Dalnovo.Modules.Clipboard.Services.Caching;
using Dalnovo.Modules.Clipboard.Services.WebMetadata;
using Dalnovo.Modules.Clipboard.ViewModels;
using Dalnovo.Modules.Clipboard.Views;
using Dalnovo.Modules.Clipboard.Windows;
using Dalnovo.Modules.Settings.Services;
using Dalnovo.Modules.Settings.ViewModels;
using Dalnovo.Modules.Settings.Views;
using Dalnovo.Modules.Settings.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using SharpHook;

namespace Dalnovo;

public static class ServiceCollectionExtensions
{
    public static void AddCommonServices(
        this IServiceCollection collection)
    {
        {
            // Writes Information level and above to the console, with each line showing the time,
            // a three-letter level, the message and any exception.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.Console(
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
                )
                .CreateLogger();

            collection.AddLogging(builder =>
            {
                // With dispose set to false, the logging provider leaves the global Log.Logger
                // open when it is disposed.
                builder.AddSerilog(Log.Logger, dispose: false);
            });
        }

        {
            // Both the context and its options are scoped, so resolving the context needs a scope,
            // as the migration at startup does.
            collection.AddDbContext<ClipboardDbContext>(options =>
                {
                    options.UseSqlite(ClipboardDbHelper.DbConnectionString)
                        .EnableSensitiveDataLogging(false);
                }, ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);
        }

        {
            // Services
            collection.AddSingleton<IGlobalHookService, GlobalHookService>();
            // Each of these has one instance for the provider's lifetime, shared by every
            // consumer.
            collection.AddSingleton<IUpdateService, UpdateService>();
            collection.AddSingleton<ICacheCleanPeriodicService, CacheCleanPeriodicService>();
            collection.AddSingleton<IMemoryCachingService, MemoryCachingService>();
            collection.AddSingleton<IFileCachingService, FileCachingService>();
            collection.AddSingleton<IDataCachingService, DataCachingService>();
            collection.AddSingleton<IDalnovoApiService, DalnovoApiService>();
            collection.AddSingleton<IWebMetadataService, WebMetadataService>();
            collection.AddSingleton<ISettingsService, SettingsService>();
            // Data
            collection.AddSingleton<MouseClickDetection>();
        }

        {
            // Platform interops. Power is transient: App disposes it on deactivation and resolves a new one.
            collection.AddSingleton<IWindowInterop, WindowsWindowInterop>();
            collection.AddTransient<IPowerInterop, WindowsPowerInterop>();
            collection.AddSingleton<IPermissionInterop, WindowsPermissionInterop>();
            collection.AddSingleton<IStartupInterop, WindowsStartupInterop>();
        }
    }

    public static void AddWindows(
        this IServiceCollection collection)
    {
        // Windows are transient, so a new instance is created whenever a closed settings or
        // permission window is reopened.
        collection.AddTransient<PermissionWindow>();
        collection.AddTransient<SettingsWindow>();
        collection.AddTransient<ClipboardWindow>();
    }

    public static void AddViews(
        this IServiceCollection collection)
    {
        collection.AddTransient<ClipboardView>();
        // Each view and view model is created new on every resolve, with nothing shared between
        // them.
        collection.AddTransient<ClipboardViewModel>();
        collection.AddTransient<ClipboardTextItemViewModel>();
        collection.AddTransient<ClipboardCodeItemViewModel>();
        collection.AddTransient<ClipboardUrlItemViewModel>();
        collection.AddTransient<ClipboardCoordsItemViewModel>();
        collection.AddTransient<ClipboardHexColorItemViewModel>();
        collection.AddTransient<ClipboardImageItemViewModel>();
        collection.AddTransient<ClipboardAudioItemViewModel>();
        collection.AddTransient<ClipboardVideoItemViewModel>();
        collection.AddTransient<ClipboardArchiveItemViewModel>();
        collection.AddTransient<ClipboardDocumentItemViewModel>();
        collection.AddTransient<ClipboardFilesItemViewModel>();
        collection.AddTransient<ClipboardFolderItemViewModel>();
        collection.AddTransient<SettingsView>();
        collection.AddTransient<SettingsViewModel>();
    }
}
