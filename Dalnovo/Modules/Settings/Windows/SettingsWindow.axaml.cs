/*
 * Builds a settings window with its own title-bar controls: after the XAML loads, named close and
 * minimize buttons are wired up, and a left-button press lets the user drag the window.
 */
using Avalonia.Controls;
using Avalonia.Input;


namespace Dalnovo.Modules.Settings.Windows;

public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();
        
        // Lookups depend on InitializeComponent having run; an absent name returns null, so that
        // button is left unwired.
        Button? closeButton = this.FindControl<Button>("CloseButton");
        Button? minimizeButton = this.FindControl<Button>("MinimizeButton");

        if (closeButton != null)
        {
            closeButton.Click += (_, _) => Close();
        }

        if (minimizeButton != null)
        {
            minimizeButton.Click += (_, _) => WindowState = WindowState.Minimized;
        }
    }

    private void Window_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only the left button starts a drag.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            BeginMoveDrag(e);
        }
    }
}
