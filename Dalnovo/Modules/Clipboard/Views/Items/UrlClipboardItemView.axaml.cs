/*
 * Avalonia code-behind whose constructor only loads this URL item view's paired markup.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class UrlClipboardItemView : UserControl
{
    public UrlClipboardItemView()
    {
        InitializeComponent();
    }
}
