/*
 * Avalonia user control whose constructor only builds its content from the paired markup.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace Dalnovo.Modules.Clipboard.Views.Items;

public partial class DocumentClipboardItemView : UserControl
{
    public DocumentClipboardItemView()
    {
        // Must run first; markup-declared child controls do not exist before this call.
        InitializeComponent();
    }
}
