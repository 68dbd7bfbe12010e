/*
 * A combo box item that pairs a duration with its label; its equality and hash depend only on the
 * duration.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Dalnovo.Modules.Settings.ViewModels;

public partial class ComboBoxHistory(int duration, string text) : ObservableObject, IEquatable<ComboBoxHistory>
{
    [ObservableProperty] private int _duration = duration;

    [ObservableProperty] private string _text = text;

    /// <summary>
    /// Text is ignored, so (30, "30 days") equals (30, "Month"), and GetHashCode agrees by hashing
    /// Duration alone.
    /// </summary>
    public bool Equals(ComboBoxHistory? other)
    {
        return other != null && Duration == other.Duration;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ComboBoxHistory);
    }

    public override int GetHashCode()
    {
        return Duration.GetHashCode();
    }

    public static bool operator ==(ComboBoxHistory? left, ComboBoxHistory? right)
    {
        // The default comparer handles nulls: two nulls are equal, and one null is not.
        return EqualityComparer<ComboBoxHistory>.Default.Equals(left, right);
    }

    public static bool operator !=(ComboBoxHistory? left, ComboBoxHistory? right)
    {
        return !(left == right);
    }
}
