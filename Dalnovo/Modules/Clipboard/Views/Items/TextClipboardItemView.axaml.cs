/*
 * Avalonia code-behind whose constructor only loads this text item view's paired markup.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class TextClipboardItemView : UserControl
{
    public TextClipboardItemView()
    {
        InitializeComponent();
    }
}
