/*
 * A combo box item that pairs a window position mode with its display label. Equality, hashing and
 * both operators compare the mode alone, so items with the same mode but different labels are
 * equal.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dalnovo.Modules.Clipboard.Windows;

namespace Dalnovo.Modules.Settings.ViewModels;

public partial class ComboBoxPosition(WindowPositionMode position, string text)
    : ObservableObject, IEquatable<ComboBoxPosition>
{
    [ObservableProperty] private WindowPositionMode _position = position;

    [ObservableProperty] private string _text = text;

    public bool Equals(ComboBoxPosition? other)
    {
        return other != null && Position == other.Position;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ComboBoxPosition);
    }

    public override int GetHashCode()
    {
        return Position.GetHashCode();
    }

    public static bool operator ==(ComboBoxPosition? left, ComboBoxPosition? right)
    {
        // The default comparer lets null operands compare without throwing; two nulls give true.
        return EqualityComparer<ComboBoxPosition>.Default.Equals(left, right);
    }

    public static bool operator !=(ComboBoxPosition? left, ComboBoxPosition? right)
    {
        return !(left == right);
    }
}
