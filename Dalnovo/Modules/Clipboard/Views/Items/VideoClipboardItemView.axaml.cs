/*
 * Code-behind that only builds the video item view from its markup.
 */
using Avalonia.Controls;
using AsyncImageLoader;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class VideoClipboardItemView : UserControl
{
    public VideoClipboardItemView()
    {
        InitializeComponent();
    }
}
