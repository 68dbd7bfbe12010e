using Avalonia;
using Avalonia.Headless.XUnit;
using Dalnovo.Common.Services;
using SharpHook.Data;

using static Dalnovo.Tests.TestApp;

namespace Dalnovo.Tests;

/// <summary>
/// Drives the SharpHook stand-in with xdotool under Xvfb (.ci/run runs the tests under xvfb-run).
/// </summary>
public class GlobalHookServiceTests
{
    [AvaloniaFact]
    public void Hotkey_FiresOnFullCombinationOnly_AndNotAfterUnregister()
    {
        var service = new GlobalHookService();
        service.Start();
        Assert.True(service.IsRunning);
        var fired = 0;
        var id = service.RegisterHotkey([KeyCode.VcLeftControl, KeyCode.VcLeftShift, KeyCode.VcK], () => fired++);
        Settle();

        XDoTool("keydown ctrl+k"); Settle(100); XDoTool("keyup ctrl+k");
        Settle();
        Assert.Equal(0, fired);

        XDoTool("keydown ctrl+shift+k"); Settle(100); XDoTool("keyup ctrl+shift+k");
        PumpUntil(() => fired > 0);
        Assert.Equal(1, fired);

        service.UnregisterHotkey(id);
        XDoTool("keydown ctrl+shift+k"); Settle(100); XDoTool("keyup ctrl+shift+k");
        Settle();
        Assert.Equal(1, fired);
        service.Stop();
    }

    [AvaloniaFact]
    public void MouseCallback_GetsPressPosition()
    {
        var service = new GlobalHookService();
        service.Start();
        Point? pressed = null;
        var id = service.RegisterMousePressedCallback((point, _) => pressed = point, MouseButton.Button1);
        Settle();

        XDoTool("mousemove 123 234 mousedown 1"); Settle(100); XDoTool("mouseup 1");
        PumpUntil(() => pressed is not null);

        Assert.Equal(new Point(123, 234), pressed);
        service.UnregisterMouseCallback(id);
        service.Stop();
    }
}
