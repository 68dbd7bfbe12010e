namespace Dalnovo.Modules.Clipboard.Models
{
    public enum ETextFormat
    {
        Unknown,
        Plain,
        Rtf,
        Html
    }
}
