/*
 * Reply body with a success flag and optional message and error texts, mapped by lowercase JSON
 * names.
 */
using Newtonsoft.Json;

namespace Dalnovo.Modules.Settings.ViewModels;

public class WaitlistResponse
{
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("message")]
    public string? Message { get; set; }

    [JsonProperty("error")]
    public string? Error { get; set; }
}
