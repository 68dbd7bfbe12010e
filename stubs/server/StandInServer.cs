// Stand-in for the program's servers, which can't be had here: the news text, the e-mail waitlist, the
// screenshot API and (from a folder) the update feed. It binds to 127.0.0.1 only. A page renderer is not
// rebuilt: the screenshot endpoint answers a plain PNG for the URL it is given.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text;

namespace Dalnovo.StandIn;

public static class StandInServer
{
    /// <summary>
    /// Settings: --urls (default http://127.0.0.1:5199), --news FILE (default news.md beside the server),
    /// --feed FOLDER (an update feed served under /releases/).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5199";
        if (urls.Split(';').Any(url => !new Uri(url).IsLoopback))
            throw new ArgumentException("The stand-in server binds to 127.0.0.1 only");
        builder.WebHost.UseUrls(urls);

        var app = builder.Build();
        var newsFile = app.Configuration["news"] ?? Path.Combine(AppContext.BaseDirectory, "news.md");
        var feedFolder = app.Configuration["feed"];
        var waitlist = new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        app.MapGet("/app/desktop-news.md", () => File.Exists(newsFile)
            ? Results.Text(File.ReadAllText(newsFile), "text/markdown")
            : Results.NotFound());

        app.MapPost("/api/waitlist", (WaitlistRequest request) =>
        {
            var email = request.Email?.Trim() ?? string.Empty;
            var at = email.IndexOf('@');
            if (at <= 0 || at != email.LastIndexOf('@') || !email[(at + 1)..].Contains('.') || email.Any(char.IsWhiteSpace))
                return Results.BadRequest(new { success = false, error = "Please enter a valid email address." });

            return waitlist.TryAdd(email, DateTime.UtcNow)
                ? Results.Ok(new { success = true, message = $"{email} is on the waitlist. Thank you!" })
                : Results.Conflict(new { success = false, error = "This email is already on the waitlist." });
        });

        app.MapGet("/v1/screenshot", (string url, string? device, string? size) =>
        {
            var (width, height) = size == "thumbnail" ? (320, 200) : device == "mobile" ? (390, 844) : (1280, 800);
            return Results.File(Png.Solid(width, height, Colour(url)), "image/png");
        });

        if (feedFolder is not null)
            app.MapGet("/releases/{file}", (string file) =>
            {
                var path = Path.Combine(feedFolder, Path.GetFileName(file));
                return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
            });

        return app;
    }

    public static void Main(string[] args) => Create(args).Run();

    /// <summary>
    /// Each URL gets its own colour, so different pages give different images.
    /// </summary>
    private static (byte R, byte G, byte B) Colour(string url)
    {
        var hash = url.Aggregate(17u, (h, c) => h * 31 + c);
        return ((byte)(hash >> 16), (byte)(hash >> 8), (byte)hash);
    }

    private record WaitlistRequest(string? Email);
}

/// <summary>
/// The smallest PNG writer: one solid-colour RGB image.
/// </summary>
public static class Png
{
    private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        var c = (uint)n;
        for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    public static byte[] Solid(int width, int height, (byte R, byte G, byte B) colour)
    {
        var row = new byte[1 + width * 3];
        for (var x = 0; x < width; x++) (row[1 + x * 3], row[2 + x * 3], row[3 + x * 3]) = colour;

        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
            for (var y = 0; y < height; y++) zlib.Write(row);

        using var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        (header[8], header[9]) = (8, 2); // 8-bit RGB
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var length = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
        png.Write(length);
        png.Write(typeAndData);
        var crc = typeAndData.Aggregate(0xFFFFFFFFu, (c, b) => CrcTable[(c ^ b) & 0xFF] ^ (c >> 8)) ^ 0xFFFFFFFFu;
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(length, crc);
        png.Write(length);
    }
}
