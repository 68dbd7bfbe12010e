namespace Dalnovo.Common.Interops;

public interface IPowerInterop : IDisposable
{
    event EventHandler? SystemSuspending;
    event EventHandler? SystemResuming;
    void StartMonitoring();
    void StopMonitoring();
}
