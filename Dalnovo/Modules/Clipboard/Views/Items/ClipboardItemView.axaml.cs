/*
 * Avalonia user control whose content comes entirely from its XAML markup.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

/// <summary>
/// View for a clipboard history item in the list
/// </summary>
public partial class ClipboardItemView : UserControl
{
    public ClipboardItemView()
    {
        // Loads the XAML-defined content; child controls don't exist before this call.
        InitializeComponent();
    }
}
