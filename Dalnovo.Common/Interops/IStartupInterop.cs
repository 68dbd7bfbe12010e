namespace Dalnovo.Common.Interops;

public interface IStartupInterop
{
    bool IsAutorunEnabled();
    void AutorunOnStartupEnable();
    void AutorunOnStartupDisable();
}
