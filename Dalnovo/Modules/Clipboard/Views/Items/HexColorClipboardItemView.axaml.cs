/*
 * Code-behind whose constructor only loads this control's visual tree from its paired AXAML
 * markup.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class HexColorClipboardItemView : UserControl
{
    public HexColorClipboardItemView()
    {
        InitializeComponent();
    }
}
