/*
 * Avalonia user control whose constructor loads the layout declared in its companion XAML file.
 */
using Avalonia.Controls;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class CoordsClipboardItemView : UserControl
{
	public CoordsClipboardItemView()
	{
		InitializeComponent();
	}
}
