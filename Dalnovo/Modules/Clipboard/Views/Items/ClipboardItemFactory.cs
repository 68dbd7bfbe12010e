/*
 * Chooses which item view displays a clipboard entry by matching the view model's runtime type
 * against the specialised item view models, falling back to the plain text view for any other
 * type.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public static class ClipboardItemFactory
{
    /// <summary>
    /// The first matching arm wins, so arm order matters if one view model type derives from
    /// another. Recycling is off, so each entry gets a freshly built view instead of reusing one
    /// built for another item.
    /// </summary>
    public static readonly IDataTemplate GetContentTemplate = new FuncDataTemplate<ViewModels.ClipboardItemViewModel>(
        (vm, _) => vm switch
        {
            ViewModels.ClipboardUrlItemViewModel => new UrlClipboardItemView(),
            ViewModels.ClipboardCoordsItemViewModel => new CoordsClipboardItemView(),
            ViewModels.ClipboardHexColorItemViewModel => new HexColorClipboardItemView(),
            ViewModels.ClipboardCodeItemViewModel => new CodeClipboardItemView(),
            ViewModels.ClipboardImageItemViewModel => new ImageClipboardItemView(),
            ViewModels.ClipboardAudioItemViewModel => new AudioClipboardItemView(),
            ViewModels.ClipboardVideoItemViewModel => new VideoClipboardItemView(),
            ViewModels.ClipboardDocumentItemViewModel => new DocumentClipboardItemView(),
            ViewModels.ClipboardArchiveItemViewModel => new ArchiveClipboardItemView(),
            ViewModels.ClipboardFilesItemViewModel => new FilesClipboardItemView(),
            ViewModels.ClipboardFolderItemViewModel => new FolderClipboardItemView(),
            _ => new TextClipboardItemView(),
        },
        supportsRecycling: false
    );
}
