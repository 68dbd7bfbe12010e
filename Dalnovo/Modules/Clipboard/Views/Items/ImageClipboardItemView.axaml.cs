/*
 * Avalonia user control whose layout comes from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class ImageClipboardItemView : UserControl
{
    public ImageClipboardItemView()
    {
        // Loads the XAML-defined content; without this call the control shows nothing.
        InitializeComponent();
    }
}
