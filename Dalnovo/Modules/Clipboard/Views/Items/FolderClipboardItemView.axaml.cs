/*
 * Code-behind for a user control; its constructor only loads the control's visual tree from the
 * paired AXAML markup.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class FolderClipboardItemView : UserControl
{
    public FolderClipboardItemView()
    {
        InitializeComponent();
    }
}
