using System;

namespace Dalnovo.Modules.Clipboard.Models
{
    /// <summary>
    /// Event payload. Timestamp is taken from the local clock when the args are built, not from the
    /// data.
    /// </summary>
    public class ClipboardChangedEventArgs(ClipboardData data) : EventArgs
    {
        public ClipboardData Data { get; } = data;
        public DateTime Timestamp { get; } = DateTime.Now;
    }
}
