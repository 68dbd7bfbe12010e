/*
 * Code-behind for the settings view that wires the section buttons, the shortcut recorder and the
 * two address copy buttons to a SettingsViewModel taken from DataContext. Once the view is
 * attached to the visual tree, it highlights the General section, hooks up the copy handlers,
 * writes the addresses into their buttons and attaches the key handlers. While the view model
 * reports recording, each key press and release on the record button is turned into a SharpHook
 * key code and passed to it. A section click runs the matching view-model command and then
 * restyles the buttons so that only the clicked one looks active.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Dalnovo.Common.Extensions;
using Dalnovo.Modules.Settings.ViewModels;
using SharpHook.Data;

namespace Dalnovo.Modules.Settings.Views;

public partial class SettingsView : UserControl
{
    /// <summary>
    /// Text and icon colours for the selected and unselected section buttons, shared by all
    /// instances.
    /// </summary>
    private static readonly SolidColorBrush ActiveTextColor = new(Color.Parse("White"));
    private static readonly SolidColorBrush InactiveTextColor = new(Color.Parse("#B0B0B5"));

    /// <summary>
    /// A diagonal gradient, from top-left to bottom-right, used as the background of the selected
    /// section button.
    /// </summary>
    private static readonly LinearGradientBrush ActiveButtonBrush = new()
    {
        StartPoint = RelativePoint.Parse("0%,0%"),
        EndPoint = RelativePoint.Parse("100%,100%"),
        GradientStops = new GradientStops
        {
            new GradientStop(Color.Parse("#7B8BF2"), 0),
            new GradientStop(Color.Parse("#8A5BAA"), 1),
        },
    };

    /// <summary>
    /// For each button, the content and background it had before its first copy click; these are
    /// put back after every feedback period.
    /// </summary>
    private readonly Dictionary<Button, (object? Content, IBrush? Background)> _originalButtonLooks = [];

    /// <summary>
    /// This is null until a SettingsViewModel is set as DataContext, so each use checks it first.
    /// </summary>
    private SettingsViewModel? ViewModel => DataContext as SettingsViewModel;

    public SettingsView()
    {
        InitializeComponent();
        // Combo box items are built by CreateItemTextBlock, which is given the name of each item
        // type's Text property.
        WindowPositionComboBox.ItemTemplate = new FuncDataTemplate<ComboBoxPosition>((_, _) => CreateItemTextBlock(nameof(ComboBoxPosition.Text)));
        HistoryDurationComboBox.ItemTemplate = new FuncDataTemplate<ComboBoxHistory>((_, _) => CreateItemTextBlock(nameof(ComboBoxHistory.Text)));
        // The copy handlers and address texts need ViewModel at attach time and are skipped if it
        // is still null then.
        AttachedToVisualTree += (_, _) =>
        {
            SetActiveButton(GeneralButton);
            SetupCryptoButtonHandlers();
            SetCryptoAddresses();
            SetupKeyHandlers();
        };
    }

    private void SetupKeyHandlers()
    {
        // Leaving the button ends an active recording, since key events are read only on this
        // button.
        RecordShortcutButton.LostFocus += (_, _) =>
        {
            if (ViewModel?.IsRecordingShortcut == true) ViewModel.StopRecordingShortcutCommand.Execute(null);
        };

        RecordShortcutButton.KeyDown += OnKeyDown;
        RecordShortcutButton.KeyUp += OnKeyUp;
        // Clicking gives the button keyboard focus, which KeyDown and KeyUp need in order to
        // receive keys.
        RecordShortcutButton.Click += (_, _) => RecordShortcutButton.Focus();
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Keys pass through untouched unless recording is active.
        if (ViewModel?.IsRecordingShortcut != true) return;

        // Enter ends the recording instead of becoming part of the shortcut.
        if (e.Key == Key.Enter)
        {
            ViewModel.StopRecordingShortcutCommand.Execute(null);
            e.Handled = true;
            return;
        }

        var keyCode = e.Key.ToKeyCode();
        // Keys with no SharpHook code are left unhandled and are not added.
        if (keyCode == KeyCode.VcUndefined) return;

        e.Handled = true;
        ViewModel.AddKeyToShortcut(keyCode);
    }

    private void OnKeyUp(object? sender, KeyEventArgs e)
    {
        if (ViewModel?.IsRecordingShortcut != true) return;

        var keyCode = e.Key.ToKeyCode();
        if (keyCode == KeyCode.VcUndefined) return;

        // A release hands the same mapped code to RemoveKeyFromShortcut, mirroring
        // AddKeyToShortcut on press.
        ViewModel.RemoveKeyFromShortcut(keyCode);
        e.Handled = true;
    }

    private void SetCryptoAddresses()
    {
        // Each button's TextBlock gets its address; a button whose content is not a TextBlock
        // keeps its text.
        if (ViewModel == null) return;

        var bitcoinButton = this.FindControl<Button>("BitcoinButton");
        var ethereumButton = this.FindControl<Button>("EthereumButton");

        if ((bitcoinButton?.Content as TextBlock) is { } bitcoinText)
        {
            bitcoinText.Text = ViewModel.BitcoinAddress;
        }

        if ((ethereumButton?.Content as TextBlock) is { } ethereumText)
        {
            ethereumText.Text = ViewModel.EthereumAddress;
        }
    }

    private void OnGeneralButtonClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ShowGeneralCommand.Execute(null);
        SetActiveButton(GeneralButton);
    }

    private void OnDonateButtonClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ShowDonateCommand.Execute(null);
        SetActiveButton(DonateButton);
    }

    private void OnNewsButtonClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ShowNewsCommand.Execute(null);
        SetActiveButton(NewsButton);
    }

    private void SetActiveButton(Button activeButton)
    {
        // All three buttons are reset first, so the previous selection loses its highlight
        // whichever button it was.
        ResetButton(GeneralButton);
        ResetButton(NewsButton);
        ResetButton(DonateButton);

        activeButton.Background = ActiveButtonBrush;
        // When the content is not a Grid, only the background changes; a Grid must hold at least
        // two children for the index lookups below.
        if (activeButton.Content is not Grid activeContent) return;

        // Assuming PathIcon is first child and TextBlock is second
        var textBlock = activeContent.Children[1] as TextBlock;
        var pathIcon = activeContent.Children[0] as PathIcon;

        // Update path color
        if (pathIcon != null)
            pathIcon.Foreground = ActiveTextColor;

        // Update text
        if (textBlock == null) return;
        textBlock.Foreground = ActiveTextColor;
        textBlock.FontWeight = FontWeight.SemiBold;
    }

    private void ResetButton(Button button)
    {
        // Mirrors SetActiveButton with a transparent background, the inactive colour and normal
        // weight.
        button.Background = Brushes.Transparent;
        if (button.Content is not Grid content) return;

        // Assuming PathIcon is first child and TextBlock is second
        var textBlock = content.Children[1] as TextBlock;
        var pathIcon = content.Children[0] as PathIcon;

        // Update path color
        if (pathIcon != null)
            pathIcon.Foreground = InactiveTextColor;

        // Update text
        if (textBlock == null) return;
        textBlock.Foreground = InactiveTextColor;
        textBlock.FontWeight = FontWeight.Normal;
    }

    private void SetupCryptoButtonHandlers()
    {
        // Without a view model, no copy handler is attached and the address buttons do nothing
        // when clicked.
        if (ViewModel == null) return;

        var bitcoinButton = this.FindControl<Button>("BitcoinButton");
        var ethereumButton = this.FindControl<Button>("EthereumButton");

        if (bitcoinButton != null)
        {
            bitcoinButton.Click += async (_, _) =>
                await CopyToClipboardWithFeedback(ViewModel.BitcoinAddress, bitcoinButton);
        }

        if (ethereumButton != null)
        {
            ethereumButton.Click += async (_, _) =>
                await CopyToClipboardWithFeedback(ViewModel.EthereumAddress, ethereumButton);
        }
    }

    /// <summary>
    /// Copies the text and shows a two-second confirmation, or a two-second failure note, in place
    /// of the button content, then restores the stored look.
    /// </summary>
    private async Task CopyToClipboardWithFeedback(string text, Button button)
    {
        // The original content and background are kept so the button can be restored after the
        // feedback. They are taken at the first click only, since a click during the feedback
        // would take the feedback for them.
        if (!_originalButtonLooks.TryGetValue(button, out var originalLook))
            _originalButtonLooks[button] = originalLook = (button.Content, button.Background);
        var (originalContent, originalBackground) = originalLook;

        try
        {
            var topLevel = TopLevel.GetTopLevel(this);
            // A missing top level or clipboard is thrown, so it shows the same failure note as any
            // other clipboard error.
            var clipboard = topLevel?.Clipboard ?? throw new Exception("Clipboard is not available");
            await clipboard.SetTextAsync(text);
            button.Content = new TextBlock
            {
                Text = "✓ Copied",
                Foreground = new SolidColorBrush(Colors.LightGreen),
                FontWeight = FontWeight.SemiBold,
                FontSize = 14,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // The success state also swaps the background; the failure state keeps the current
            // one.
            button.Background = new SolidColorBrush(Color.Parse("#40404080"));

            await Task.Delay(2000);
        }
        catch (Exception)
        {
            button.Content = new TextBlock
            {
                Text = "Failed",
                Foreground = new SolidColorBrush(Colors.IndianRed),
                FontSize = 14,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            await Task.Delay(2000);
        }
        finally
        {
            // The stored look is restored through the UI dispatcher after either branch's delay
            // has run.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                button.Content = originalContent;
                button.Background = originalBackground;
            });
        }
    }
}
