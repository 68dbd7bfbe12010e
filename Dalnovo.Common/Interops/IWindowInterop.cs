namespace Dalnovo.Common.Interops;

public interface IWindowInterop
{
    void HideFromAltTab(nint handle);
    void SetWindowOnTop(nint handle);
    nint GetActiveWindow();
    void BringToForeground(nint handle);
    void SetActiveWindow(nint handle);
}
