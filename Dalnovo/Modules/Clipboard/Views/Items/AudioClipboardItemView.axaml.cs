/*
 * Audio clipboard item view code-behind; its constructor only loads the markup layout.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class AudioClipboardItemView : UserControl
{
    public AudioClipboardItemView()
    {
        InitializeComponent();
    }
}
