using System.Runtime.InteropServices;

namespace Dalnovo.Common.Interops.WindowsInterops;

/// <summary>
/// Suspend and resume notifications through powrprof's PowerRegisterSuspendResumeNotification.
/// </summary>
public class WindowsPowerInterop : IPowerInterop
{
    private const uint DEVICE_NOTIFY_CALLBACK = 2;
    private const uint PBT_APMSUSPEND = 0x4;
    private const uint PBT_APMRESUMESUSPEND = 0x7;
    private const uint PBT_APMRESUMEAUTOMATIC = 0x12;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate uint DeviceNotifyCallbackRoutine(nint context, uint type, nint setting);

    [StructLayout(LayoutKind.Sequential)]
    private struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
    {
        public nint Callback;
        public nint Context;
    }

    [DllImport("powrprof.dll", SetLastError = true)]
    private static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, out nint registrationHandle);

    [DllImport("powrprof.dll", SetLastError = true)]
    private static extern uint PowerUnregisterSuspendResumeNotification(nint registrationHandle);

    // Kept in a field so the delegate outlives the native registration.
    private readonly DeviceNotifyCallbackRoutine _callback;
    private nint _registration;

    public event EventHandler? SystemSuspending;
    public event EventHandler? SystemResuming;

    public WindowsPowerInterop()
    {
        _callback = OnPowerEvent;
    }

    public void StartMonitoring()
    {
        if (_registration != 0) return;
        var parameters = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            Callback = Marshal.GetFunctionPointerForDelegate(_callback)
        };
        PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK, ref parameters, out _registration);
    }

    public void StopMonitoring()
    {
        if (_registration == 0) return;
        PowerUnregisterSuspendResumeNotification(_registration);
        _registration = 0;
    }

    private uint OnPowerEvent(nint context, uint type, nint setting)
    {
        // A resume from a user action may report both resume types; each is passed on.
        if (type == PBT_APMSUSPEND)
            SystemSuspending?.Invoke(this, EventArgs.Empty);
        else if (type is PBT_APMRESUMESUSPEND or PBT_APMRESUMEAUTOMATIC)
            SystemResuming?.Invoke(this, EventArgs.Empty);
        return 0;
    }

    public void Dispose()
    {
        StopMonitoring();
        GC.SuppressFinalize(this);
    }
}
