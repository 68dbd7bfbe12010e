/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class FilesClipboardItemView : UserControl
{
    public FilesClipboardItemView()
    {
        InitializeComponent();
    }
}
