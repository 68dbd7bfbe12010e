namespace Dalnovo.Common.Interops.WindowsInterops;

/// <summary>
/// Windows asks no accessibility permission for global hooks: always granted, nothing to watch.
/// </summary>
public class WindowsPermissionInterop : IPermissionInterop
{
    public event EventHandler<PermissionChangedEventArgs>? PermissionChanged
    {
        add { }
        remove { }
    }

    public bool HasAccessibilityPermission() => true;

    public void RequestAccessibilityPermission()
    {
    }

    public void StartPermissionMonitoring()
    {
    }

    public void StopPermissionMonitoring()
    {
    }
}
