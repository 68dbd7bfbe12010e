using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using PostIt.Example;
using PostIt.Views;

namespace Dalnovo.Tests;

public class SessionStatusBannerTests
{
    [AvaloniaFact]
    public void Banner_ShowsStatus_TogglesButtons_AndRunsBoundCommands()
    {
        var viewModel = new ExampleSessionViewModel();
        var window = new Window { Content = new SessionStatusBanner { DataContext = viewModel } };
        window.Show();

        var text = window.GetLogicalDescendants().OfType<TextBlock>().First();
        Button ButtonWith(string content) =>
            window.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == content);

        Assert.Equal("Not connected", text.Text);
        Assert.True(ButtonWith("Se connecter").IsVisible);
        Assert.False(ButtonWith("Se déconnecter").IsVisible);

        ButtonWith("Se connecter").Command!.Execute(null);
        Assert.Equal("Connected as example@postit.local", text.Text);
        Assert.False(ButtonWith("Se connecter").IsVisible);
        Assert.True(ButtonWith("Se déconnecter").IsVisible);

        ButtonWith("Se déconnecter").Command!.Execute(null);
        Assert.True(ButtonWith("Se connecter").IsVisible);

        ButtonWith("Paramètres").Command!.Execute(null);
        Assert.Equal(1, viewModel.SettingsOpened);
    }
}
