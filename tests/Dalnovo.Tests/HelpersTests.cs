using Avalonia.Input;
using Dalnovo.Common.Extensions;
using Dalnovo.Common.Helpers;
using SharpHook.Data;

namespace Dalnovo.Tests;

public class HelpersTests
{
    [Theory]
    [InlineData("https://example.com/page?q=1", true)]
    [InlineData("  http://localhost:8080  ", true)]
    [InlineData("ftp://example.com", false)]
    [InlineData("https://example.com and more", false)]
    [InlineData("example.com", false)]
    public void IsUrl_AcceptsOnlyOneHttpAddress(string text, bool expected) =>
        Assert.Equal(expected, TextPatternHelper.IsUrl(text));

    [Theory]
    [InlineData("48.8584, 2.2945", true)]
    [InlineData("-33.8688,151.2093", true)]
    [InlineData("91.5, 10.0", false)]
    [InlineData("1, 2", false)]
    public void IsCoordinates_NeedsDecimalPairInRange(string text, bool expected) =>
        Assert.Equal(expected, TextPatternHelper.IsCoordinates(text));

    [Theory]
    [InlineData("ff8800", true)]
    [InlineData("#ff8800", true)]
    [InlineData("#f80", true)]
    [InlineData("f80", false)]
    [InlineData("#ff88zz", false)]
    public void IsHexColor_AcceptsBareSixDigitsOrHashForms(string text, bool expected) =>
        Assert.Equal(expected, TextPatternHelper.IsHexColor(text));

    [Fact]
    public void IsLikelyCode_NeedsSeveralCodeFeatures()
    {
        Assert.True(TextPatternHelper.IsLikelyCode("public int Add(int a, int b)\n{\n    return a + b;\n}"));
        Assert.False(TextPatternHelper.IsLikelyCode("Dear team, the meeting moves to Friday."));
    }

    [Fact]
    public void Base64_DataUrl_ExtractsExtensionAndBytes()
    {
        var text = "data:image/png;base64," + Convert.ToBase64String([1, 2, 3]);
        Assert.True(Base64FileHelper.IsDataUrl(text));
        var (extension, bytes) = Base64FileHelper.ExtractData(text);
        Assert.Equal(".png", extension);
        Assert.Equal([1, 2, 3], bytes);

        Assert.Equal(".jpg", Base64FileHelper.ExtractData("data:image/jpeg;charset=x;base64,AQI=").Extension);
        Assert.False(Base64FileHelper.IsDataUrl("data:image/png,notbase64"));
        Assert.False(Base64FileHelper.IsDataUrl("just text"));
    }

    [Fact]
    public void FileCategories_IgnoreDotAndCase()
    {
        Assert.Equal(FileCategory.Image, FileCategorizationHelper.GetFileCategory(".PNG"));
        Assert.Equal(FileCategory.Archive, FileCategorizationHelper.GetFileCategory("zip"));
        Assert.Equal(FileCategory.Code, FileCategorizationHelper.GetFileCategory(".cs"));
        Assert.Equal(FileCategory.Other, FileCategorizationHelper.GetFileCategory(".unknown"));
        Assert.True(FileCategorizationHelper.IsPreviewableImage(".jpg"));
        Assert.False(FileCategorizationHelper.IsPreviewableImage(".psd"));
    }

    [Fact]
    public void TextFormats()
    {
        Assert.Equal("512 B", TextFormatHelper.FormatFileSize(512));
        Assert.Equal("1.5 KB", TextFormatHelper.FormatFileSize(1536));
        Assert.Equal("3 MB", TextFormatHelper.FormatFileSize(3 * 1024 * 1024));
        Assert.Equal("1 character", TextFormatHelper.FormatCharacterCount(1));
        Assert.Equal("1,234 characters", TextFormatHelper.FormatCharacterCount(1234));
        Assert.Equal("2 files", TextFormatHelper.FormatFileCount(2));
        Assert.Equal("if (x)\n    y();", TextFormatHelper.NormalizeIndentation("\n    if (x)\n\t\ty();\n  \n"));
    }

    [Fact]
    public void Keys_FormatAndMap()
    {
        Assert.Equal("Meta + Shift + V", KeyExtensions.FormatKeyCombo([KeyCode.VcLeftMeta, KeyCode.VcLeftShift, KeyCode.VcV]));
        Assert.Equal("Ctrl + Alt + F5", KeyExtensions.FormatKeyCombo([KeyCode.VcRightControl, KeyCode.VcLeftAlt, KeyCode.VcF5]));
        Assert.Equal(KeyCode.VcV, Key.V.ToKeyCode());
        Assert.Equal(KeyCode.Vc7, Key.D7.ToKeyCode());
        Assert.Equal(KeyCode.VcLeftControl, Key.LeftCtrl.ToKeyCode());
        Assert.Equal(KeyCode.VcUndefined, Key.VolumeMute.ToKeyCode());
    }
}
