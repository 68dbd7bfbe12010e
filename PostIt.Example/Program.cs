// Example: opens a window hosting SessionStatusBanner with a small view model of the example's own.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostIt.Views;

namespace PostIt.Example;

public partial class ExampleSessionViewModel : ObservableObject
{
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(StatusText), nameof(CanLogin), nameof(CanLogout))]
    private bool _isLoggedIn;

    public int SettingsOpened { get; private set; }
    public string StatusText => IsLoggedIn ? "Connected as example@postit.local" : "Not connected";
    public bool CanLogin => !IsLoggedIn;
    public bool CanLogout => IsLoggedIn;
    public IRelayCommand OpenSettingsCommand { get; }

    public ExampleSessionViewModel() => OpenSettingsCommand = new RelayCommand(() => SettingsOpened++);

    public Task LoginAsync() { IsLoggedIn = true; return Task.CompletedTask; }
    public Task LogoutAsync() { IsLoggedIn = false; return Task.CompletedTask; }
}

public class ExampleApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new Window
            {
                Title = "SessionStatusBanner example", Width = 600, Height = 120,
                Content = new SessionStatusBanner { DataContext = new ExampleSessionViewModel() }
            };
        base.OnFrameworkInitializationCompleted();
    }

    public static void Main(string[] args) =>
        AppBuilder.Configure<ExampleApp>().UsePlatformDetect().StartWithClassicDesktopLifetime(args);
}
