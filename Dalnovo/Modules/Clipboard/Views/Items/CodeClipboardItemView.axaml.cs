/*
 * Avalonia user control whose constructor builds its visual tree from the paired XAML markup.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class CodeClipboardItemView : UserControl
{
	public CodeClipboardItemView()
	{
		InitializeComponent();
	}
}
