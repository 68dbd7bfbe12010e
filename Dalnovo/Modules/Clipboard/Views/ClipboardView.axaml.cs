/*
 * A horizontally scrolling clipboard history list that turns vertical wheel input into sideways
 * scrolling, loads more items as the view nears its right end, and picks an item on Enter or tap.
 * OnLoaded first initializes the view model and then finds the list's inner ScrollViewer. The
 * scroll, wheel and reset handlers all rely on that ScrollViewer and do nothing until it is found.
 * Picking hides the window with an animation, runs the pick command, resets the list to its first
 * item and then hides the window.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Dalnovo.Modules.Clipboard.Models;
using Dalnovo.Modules.Clipboard.ViewModels;

namespace Dalnovo.Modules.Clipboard.Views;

public partial class ClipboardView : UserControl
{
    private ScrollViewer? _scrollViewer;
    private double _scrollPercentage;

    public ClipboardView()
    {
        InitializeComponent();
        // Tunnel routing lets this handler see wheel events before the list handles them.
        AddHandler(PointerWheelChangedEvent, HandleMouseWheel, RoutingStrategies.Tunnel);
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ClipboardViewModel vm)
            await vm.InitializeAsync();

        _scrollViewer = ClipboardListBox?.FindDescendantOfType<ScrollViewer>();

        if (_scrollViewer is null)
            return;

        // Removing before adding keeps one subscription when the view is loaded more than once.
        _scrollViewer.ScrollChanged -= OnScrollChanged;
        _scrollViewer.ScrollChanged += OnScrollChanged;
    }

    private async void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ClipboardViewModel vm)
            await vm.CleanupAsync();
    }

    private void OnScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        if (_scrollViewer is null)
            return;

        var maxScrollX = Math.Max(0,
            _scrollViewer.Extent.Width - _scrollViewer.Viewport.Width);
        // Example: extent 2000 and viewport 800 give a maximum of 1200, so an offset of 900 gives
        // 0.75. That shows the left arrow and triggers a load.
        _scrollPercentage = maxScrollX > 0 ? _scrollViewer.Offset.X / maxScrollX : 0;
        LeftArrowButton.IsVisible = _scrollPercentage > 0.08;

        // Every scroll change at or past 70% runs the load command again.
        if (_scrollPercentage < 0.7)
            return;

        if (DataContext is not ClipboardViewModel vm)
            return;

        vm.LoadItemsCommand.ExecuteAsync(false);
    }

    private void HandleMouseWheel(object? sender, PointerWheelEventArgs e)
    {
        if (_scrollViewer is null || e.Delta.Y == 0)
            return;

        e.Handled = true;

        // One wheel notch (Delta.Y 1) moves the list 50 units left, and a notch of -1 moves it 50
        // units right. Only the left edge is clamped here.
        var newX = _scrollViewer.Offset.X - e.Delta.Y * 50;
        newX = double.Max(0, newX);

        _scrollViewer.Offset = new Avalonia.Vector(newX, _scrollViewer.Offset.Y);
    }

    private void LeftArrowButton_OnTapped(object? sender, TappedEventArgs e)
    {
        ReturnToStart();
    }

    private void SearchTextBox_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape || string.IsNullOrEmpty(SearchTextBox.Text))
            return;

        e.Handled = true;
        SearchTextBox.Clear();
        ClipboardListBox.Focus();
    }

    private async void ClipboardListBox_OnKeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
                e.Handled = true;
                await PickItem();
                break;

            case Key.Escape:
                if (!string.IsNullOrEmpty(SearchTextBox.Text))
                {
                    e.Handled = true;
                    SearchTextBox.Clear();
                    ClipboardListBox.Focus();
                    break;
                }

                // If the list is already at the start with the first item selected, Escape is left
                // unhandled.
                if ((_scrollPercentage <= 0 && ClipboardListBox.SelectedIndex <= 0))
                    break;

                e.Handled = true;
                ReturnToStart();
                break;
        }
    }

    private async void ClipboardListBox_OnTapped(object? sender, TappedEventArgs e)
    {
        await PickItem();
    }

    private async Task PickItem()
    {
        if (DataContext is not ClipboardViewModel viewModel)
            return;

        // The window is animated away before the pick runs, and it is only fully hidden after the
        // list is reset.
        await App.ClipboardWindow.AnimateHide();
        await viewModel.HandlePickCommand.ExecuteAsync(null);

        ReturnToStart();
        App.ClipboardWindow.Hide();
    }

    private void ReturnToStart()
    {
        // This does nothing until OnLoaded has found the ScrollViewer.
        if (DataContext is not ClipboardViewModel viewModel || _scrollViewer is null)
            return;

        ClipboardListBox.ScrollIntoView(0);
        ClipboardListBox.SelectedIndex = 0;
        ClipboardListBox.SelectedItem = viewModel.ClipboardHistory.FirstOrDefault();
        ClipboardListBox.ContainerFromIndex(0)?.Focus();
        LeftArrowButton.IsVisible = false;

        viewModel.ClearHistoryItemsCommand.Execute(null);
    }

    private async void Settings_OnClick(object? sender, RoutedEventArgs e)
    {
        await App.ClipboardWindow.AnimateHide();

        App.ClipboardWindow.Hide();
        App.ShowSettingsWindow();
    }
}
