using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalnovo.Tests;

public static class TestEnvironment
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// The program keeps its data under the user's ApplicationData folder; the tests get a folder of their own.
    /// </summary>
    [ModuleInitializer]
    public static void Initialize()
    {
        var home = Path.Combine(Path.GetTempPath(), $"dalnovo-tests-{Environment.ProcessId}");
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        // The Windows API stand-in reads the native environment, which Environment.SetEnvironmentVariable leaves as is.
        Environment.SetEnvironmentVariable("WINAPI_STUB_DIR", Path.Combine(home, "winapi"));
        setenv("WINAPI_STUB_DIR", Path.Combine(home, "winapi"), 1);
        Environment.SetEnvironmentVariable("DALNOVO_UPDATES_URL", MakeUpdateFeed(Path.Combine(home, "feed")));
    }

    public static string PackagesDir => Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, "packages");

    /// <summary>
    /// A local release feed, written by hand as vpk would, offering version 2.0.0 on this machine's channel.
    /// </summary>
    private static string MakeUpdateFeed(string folder)
    {
        Directory.CreateDirectory(folder);
        var package = Path.Combine(folder, "Dalnovo-2.0.0-full.nupkg");
        using (var zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("Dalnovo.nuspec").Open()))
            writer.Write("<package><metadata><id>Dalnovo</id><version>2.0.0</version></metadata></package>");

        var bytes = File.ReadAllBytes(package);
        var arch = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
        File.WriteAllText(Path.Combine(folder, $"releases.stable-linux-{arch}.json"), $$"""
            {"Assets":[{"PackageId":"Dalnovo","Version":"2.0.0","Type":"Full","FileName":"Dalnovo-2.0.0-full.nupkg",
            "SHA1":"{{Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(bytes))}}",
            "SHA256":"{{Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes))}}",
            "Size":{{bytes.Length}},"NotesMarkdown":"Faster search."}]}
            """);
        return folder;
    }
}

/// <summary>
/// A page server on 127.0.0.1 for the tests: each path answers the bytes and content type given for it.
/// </summary>
public sealed class LocalHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, (byte[] Body, string ContentType)> _routes = new();

    public string BaseAddress { get; }

    public LocalHttpServer()
    {
        var port = FreePort();
        BaseAddress = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseAddress + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public LocalHttpServer Add(string path, string body, string contentType = "text/html") =>
        Add(path, Encoding.UTF8.GetBytes(body), contentType);

    public LocalHttpServer Add(string path, byte[] body, string contentType)
    {
        _routes[path] = (body, contentType);
        return this;
    }

    public static int FreePort()
    {
        var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            if (_routes.TryGetValue(context.Request.Url!.AbsolutePath, out var route))
            {
                context.Response.ContentType = route.ContentType;
                await context.Response.OutputStream.WriteAsync(route.Body);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
