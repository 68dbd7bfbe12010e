namespace Dalnovo.Modules.Clipboard.Views.Items
{
    public partial class ArchiveClipboardItemView : global::Avalonia.Controls.UserControl
    {
        public ArchiveClipboardItemView()
        {
            this.InitializeComponent();
        }
    }
}
