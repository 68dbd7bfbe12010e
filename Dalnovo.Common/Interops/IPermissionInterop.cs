namespace Dalnovo.Common.Interops;

public class PermissionChangedEventArgs(bool isGranted) : EventArgs
{
    public bool IsGranted { get; } = isGranted;
}

public interface IPermissionInterop
{
    event EventHandler<PermissionChangedEventArgs>? PermissionChanged;
    bool HasAccessibilityPermission();
    void RequestAccessibilityPermission();
    void StartPermissionMonitoring();
    void StopPermissionMonitoring();
}
