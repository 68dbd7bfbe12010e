using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items
{
    public partial class ArchiveClipboardItemView : UserControl
    {
        public ArchiveClipboardItemView()
        {
            InitializeComponent();
        }
    }
}
