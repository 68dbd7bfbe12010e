/*
 * Avalonia user control whose constructor builds its layout from markup.
 */
using Avalonia.Controls;

namespace PostIt.Views;

public partial class SessionStatusBanner : UserControl
{
    public SessionStatusBanner()
    {
        // Loads the paired markup into this control.
        InitializeComponent();
    }
}
