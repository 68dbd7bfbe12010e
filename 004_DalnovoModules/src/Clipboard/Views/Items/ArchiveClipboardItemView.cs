using Avalonia.Markup.Xaml;

namespace Dalnovo.Modules.Clipboard.Views.Items
{
    public class ArchiveClipboardItemView : global::Avalonia.Controls.UserControl
    {
        public ArchiveClipboardItemView()
        {
            this.InitializeComponent();
        }

        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                AvaloniaXamlLoader.Load(this);
        }
    }
}
