/*
 * Builds a text block for settings item templates, with text bound to a data-context property path
 * and foreground from a theme resource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace Dalnovo.Modules.Settings.Views
{
    public partial class SettingsView : UserControl
    {
        private static TextBlock CreateItemTextBlock(string textPath)
        {
            var textBlock = new TextBlock
            {
                FontSize = 14,
                Margin = new Thickness(4, 0, 4, 0)
            };
            // The path resolves against the block's data context, which is the templated item.
            textBlock.Bind(TextBlock.TextProperty, new Binding(textPath));
            // A dynamic resource updates the colour whenever the resource changes.
            textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryColor"));
            return textBlock;
        }
    }
}
