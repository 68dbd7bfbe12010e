using Avalonia.Controls;

namespace PostIt.Views;

/// <summary>
/// Main page listing blog posts, with an editor for the selected post.
///
/// The center area is an <c>AvaloniaEdit.TextEditor</c> with line
/// numbers and scrolling. Its text is two-way bound through
/// <c>TextEditorBinding.Text</c>.
/// </summary>
public partial class MainPage : ContentPage
{
    public MainPage()
    {
        // Loads MainPage.axaml; the named buttons and the editor exist only after this call.
        InitializeComponent();
    }
}
