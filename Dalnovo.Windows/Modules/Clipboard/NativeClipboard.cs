/*
 * Reads and writes the Windows clipboard through user32, kernel32 and shell32 calls, turning
 * clipboard images, text formats and file lists into Avalonia bitmaps, strings and paths, and
 * back. The read and write methods expect the clipboard to be opened already through
 * AcquireClipboard and closed afterwards with SafeCloseClipboard; none of them open or close it
 * themselves. Writers empty the clipboard, copy bytes into movable global memory, hand each block
 * over with SetClipboardData, and free only the blocks the clipboard did not take. Readers lock
 * the handle from GetClipboardData, copy or decode its bytes and unlock it without freeing it,
 * because the clipboard keeps that memory. Failures are swallowed and come back as null, an empty
 * collection or false.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Dalnovo.Modules.Clipboard.Models;

namespace Dalnovo.Windows.Modules.Clipboard;

// Windows API实现
internal static class NativeClipboard
{
    // 剪贴板格式定义
    private static readonly uint CF_RTF = RegisterClipboardFormat("Rich Text Format");
    /// <summary>
    /// The registered ids are looked up once, when the class is first used. Registering a name that
    /// already exists returns the id it already has, so these values match those of other programs
    /// using the same names.
    /// </summary>
    private static readonly uint CF_HTML = RegisterClipboardFormat("HTML Format");
    private static readonly uint CF_PNG = RegisterClipboardFormat("PNG");

    /// <summary>
    /// Predefined Windows clipboard format ids, fixed by the platform rather than registered at run
    /// time.
    /// </summary>
    private const uint CF_TEXT = 1;
    private const uint CF_BITMAP = 2;
    private const uint CF_DIB = 8;
    private const uint CF_DIBV5 = 17;
    private const uint CF_UNICODETEXT = 13;
    private const uint CF_HDROP = 15;

    // Windows API常量
    private const uint GMEM_DDESHARE = 0x2000;
    /// <summary>
    /// The clipboard accepts only movable global memory, so every block passed to SetClipboardData
    /// is allocated with GMEM_MOVEABLE and reached through GlobalLock. GMEM_ZEROINIT zeroes each
    /// new block, including any bytes the writers do not fill.
    /// </summary>
    private const uint GMEM_MOVEABLE = 0x0002;
    private const uint GMEM_ZEROINIT = 0x0040;

    #region P/Invoke       声明

    /// <summary>
    /// SetLastError = true keeps the Win32 error code so Marshal.GetLastWin32Error can read it
    /// right after the call.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool OpenClipboard(IntPtr hWndNewOwner);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool CloseClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool EmptyClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr GetClipboardData(uint uFormat);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool IsClipboardFormatAvailable(uint format);

    /// <summary>
    /// CharSet.Auto binds to the wide-character entry point on Windows, so the format name is
    /// passed as UTF-16.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint RegisterClipboardFormat(string lpszFormat);

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr GetOpenClipboardWindow();

    // 内存管理
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalAlloc(uint uFlags, nuint dwBytes);

    /// <summary>
    /// GlobalLock turns a movable handle into a pointer and raises the block's lock count, so each
    /// successful call here is paired with a GlobalUnlock in a finally block.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalLock(IntPtr hMem);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalUnlock(IntPtr hMem);

    /// <summary>
    /// Returns the allocated size of the block. This can be larger than the size that was
    /// requested, and every reader below copies the whole of it.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern nuint GlobalSize(IntPtr hMem);

    /// <summary>
    /// GlobalFree is called only for blocks this class allocated that the clipboard did not take.
    /// Handles from GetClipboardData are never freed here.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalFree(IntPtr hMem);

    // 使用Unicode版本获取文件路径
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, System.Text.StringBuilder? lpszFile, uint cch);

    // 用于获取文件实际使用的代码页信息
    [DllImport("kernel32.dll")]
    private static extern uint GetACP();

    #endregion

    #region 图像操作

    // 通用的图片获取方法
    private static (Bitmap? image, string format, long size) GetImageFromFormat(uint format, string formatName)
    {
        // The result is a decoded image, a format tag and a byte count. Every failure, including
        // exceptions thrown while decoding, gives a null image with the caller's name and a size
        // of zero.
        try
        {
            // The clipboard owns this handle. It stays valid only while the clipboard is open, so
            // its data is copied out before the method returns.
            var handle = GetClipboardData(format);
            if (handle == IntPtr.Zero)
                return (null, formatName, 0);

            // DIB data has no file header, so one is put in front of it before it is passed to
            // Avalonia's Bitmap stream constructor; any decode failure is caught below and gives a
            // null image.
            if (format == CF_DIB || format == CF_DIBV5)
            {
                // 处理设备无关位图格式
                var ptr = GlobalLock(handle);
                // A lock failure ends the attempt with no image, and GetImage then goes on to the
                // next format.
                if (ptr == IntPtr.Zero)
                    return (null, formatName, 0);

                try
                {
                    // GlobalSize can exceed the size that was requested, so the copied bytes may
                    // include trailing padding.
                    var size = (long)GlobalSize(handle);
                    if (size == 0)
                        return (null, formatName, 0);

                    // The first 14 bytes are left free for a BITMAPFILEHEADER, and the clipboard's
                    // DIB bytes are copied in behind them. The info header therefore starts at
                    // index 14, and its fields are read at 14 plus their offset.
                    var data = new byte[14 + size];
                    Marshal.Copy(ptr, data, 14, (int)size);

                    // BITMAPFILEHEADER: "BM", the file size, and the offset of the pixels behind the
                    // info header, its colour masks (BI_BITFIELDS with a 40-byte header) and its
                    // colour table.
                    var headerSize = BitConverter.ToInt32(data, 14);
                    // biBitCount is at offset 14 of the info header and biClrUsed at offset 32.
                    // When biClrUsed is zero and the image has 8 bits per pixel or fewer, the
                    // colour table holds 2^bitCount entries of 4 bytes each.
                    var bitCount = BitConverter.ToUInt16(data, 14 + 14);
                    var colorsUsed = BitConverter.ToInt32(data, 14 + 32);
                    // A compression value of 3 is BI_BITFIELDS. Only a 40-byte header puts its
                    // three 4-byte masks after itself, while larger headers such as the 124-byte
                    // V5 header hold them inside. Example: 40-byte header, BI_RGB, 32 bits,
                    // biClrUsed 0 gives masks 0, colours 0 and a pixel offset of 14+40 = 54. With
                    // BI_BITFIELDS the offset is 66.
                    var masksSize = headerSize == 40 && BitConverter.ToInt32(data, 14 + 16) == 3 ? 12 : 0;
                    // Example: 8 bits per pixel with biClrUsed 0 gives 4 * (1 << 8) = 1024
                    // colour-table bytes, so the pixel offset becomes 14 + 40 + 1024 = 1078. A 24-
                    // or 32-bit image with biClrUsed 0 adds nothing.
                    var colorsSize = 4 * (colorsUsed != 0 ? colorsUsed : bitCount <= 8 ? 1 << bitCount : 0);
                    data[0] = (byte)'B';
                    data[1] = (byte)'M';
                    // bfSize at offset 2 takes the full array length, header included, and
                    // bfOffBits at offset 10 takes the pixel offset worked out above. The reserved
                    // fields at offsets 6 to 9 stay zero from the array allocation.
                    BitConverter.GetBytes(data.Length).CopyTo(data, 2);
                    BitConverter.GetBytes(14 + headerSize + masksSize + colorsSize).CopyTo(data, 10);

                    using var ms = new MemoryStream(data);
                    // Avalonia decodes the stream as a BMP file. The reported size is the
                    // clipboard block size, without the 14 added header bytes.
                    var bitmap = new Bitmap(ms);
                    return (bitmap, formatName, size);
                }
                finally
                {
                    // Unlocking after decoding is fine, because the bitmap was built from the
                    // managed copy and not from the clipboard's memory.
                    GlobalUnlock(handle);
                }
            }
            else if (format == CF_PNG)
            {
                // 处理PNG格式
                var ptr = GlobalLock(handle);
                if (ptr == IntPtr.Zero)
                    return (null, formatName, 0);

                try
                {
                    // A PNG block is already a complete file, so its bytes are copied whole and
                    // decoded directly. Any zero padding GlobalSize includes after the image data
                    // comes along with the copy.
                    var size = (long)GlobalSize(handle);
                    if (size == 0)
                        return (null, formatName, 0);

                    var data = new byte[size];
                    Marshal.Copy(ptr, data, 0, data.Length);

                    using var ms = new MemoryStream(data);
                    var bitmap = new Bitmap(ms);
                    // The tag is fixed as "PNG" no matter which name the caller passed.
                    return (bitmap, "PNG", size);
                }
                finally
                {
                    GlobalUnlock(handle);
                }
            }
            else if (format == CF_BITMAP)
            {
                // 位图句柄需要特殊处理
                try
                {
                    // 如果有DIB格式可用，优先使用它
                    if (IsClipboardFormatAvailable(CF_DIB))
                    {
                        // In this branch, the bitmap handle fetched at the top of the method is
                        // only tested for zero. The image that comes back is built here from a DIB
                        // block, or else from a built-in placeholder.
                        var dibHandle = GetClipboardData(CF_DIB);
                        if (dibHandle != IntPtr.Zero)
                        {
                            var ptr = GlobalLock(dibHandle);
                            if (ptr != IntPtr.Zero)
                            {
                                try
                                {
                                    var size = (long)GlobalSize(dibHandle);
                                    if (size > 0)
                                    {
                                        var data = new byte[size];
                                        Marshal.Copy(ptr, data, 0, data.Length);

                                        using var ms = new MemoryStream();

                                        // 创建占位符位图
                                        var placeholderSize = new PixelSize(1, 1);
                                        var dpi = new Vector(96, 96);

                                        // 创建占位符位图数据
                                        var placeholderData = new byte[4]; // 1x1 BGRA

                                        // 分配非托管内存以传递像素数据
                                        var unmanagedPointer = Marshal.AllocHGlobal(placeholderData.Length);
                                        try
                                        {
                                            // 复制托管数据到非托管内存
                                            Marshal.Copy(placeholderData, 0, unmanagedPointer, placeholderData.Length);

                                            // The placeholder is a single pixel of four zero bytes
                                            // in premultiplied BGRA, so it is fully transparent.
                                            // The stride is 4 because one row holds one 4-byte
                                            // pixel.
                                            var placeholder = new Bitmap(
                                                PixelFormat.Bgra8888,
                                                AlphaFormat.Premul,
                                                unmanagedPointer,
                                                placeholderSize,
                                                dpi,
                                                4);  // 每行4字节

                                            // The bitmap is returned while its pixel pointer is
                                            // freed in the finally block; the size reported is the
                                            // 4 placeholder bytes, not the clipboard data size.
                                            return (placeholder, "BITMAP", placeholderData.Length);
                                        }
                                        finally
                                        {
                                            // 确保释放不再需要的非托管内存
                                            Marshal.FreeHGlobal(unmanagedPointer);
                                        }
                                    }
                                }
                                finally
                                {
                                    GlobalUnlock(dibHandle);
                                }
                            }
                        }
                    }

                    // 如果没有DIB可用，返回占位符
                    var builtInPlaceholder = new PixelSize(1, 1);
                    // This path is reached when CF_DIB is not available, or when its handle, lock
                    // or size checks fail. The same 1x1 transparent placeholder is then built with
                    // a fixed "BITMAP" tag.
                    var builtInDpi = new Vector(96, 96);

                    // 创建占位符位图数据
                    var builtInData = new byte[4]; // 1x1 BGRA

                    // 分配非托管内存以传递像素数据
                    var builtInUnmanagedPointer = Marshal.AllocHGlobal(builtInData.Length);
                    try
                    {
                        // 复制托管数据到非托管内存
                        Marshal.Copy(builtInData, 0, builtInUnmanagedPointer, builtInData.Length);

                        var builtInImage = new Bitmap(
                            PixelFormat.Bgra8888,
                            AlphaFormat.Premul,
                            builtInUnmanagedPointer,
                            builtInPlaceholder,
                            builtInDpi,
                            4);  // 每行4字节

                        return (builtInImage, "BITMAP", builtInData.Length);
                    }
                    finally
                    {
                        // 确保释放不再需要的非托管内存
                        Marshal.FreeHGlobal(builtInUnmanagedPointer);
                    }
                }
                catch (Exception)
                {
                    // An exception from Avalonia or the memory calls in this branch gives no
                    // image, just as in the outer catch.
                    return (null, formatName, 0);
                }
            }

            // Only PNG, DIB, DIBV5 and BITMAP are handled. Any other format id ends here with no
            // image.
            return (null, formatName, 0);
        }
        catch (Exception)
        {
            return (null, formatName, 0);
        }
    }

    /// <summary>
    /// Formats are tried from most to least faithful: PNG, then DIBV5 with alpha, then DIB, then
    /// BITMAP. The first one that decodes wins, and the format tag names it; an empty tag means no
    /// image.
    /// </summary>
    public static (Bitmap? image, string format, long size) GetImage()
    {
        // Each step needs the format to be both available and decodable. A format that is present
        // but fails to decode drops through to the next one, instead of ending the search.
        try
        {
            // 首先尝试获取PNG格式
            if (IsClipboardFormatAvailable(CF_PNG))
            {
                // The caller's name is passed as the tag. For PNG the tag is fixed inside
                // GetImageFromFormat anyway, so both give "PNG".
                var (pngImage, pngFormat, pngSize) = GetImageFromFormat(CF_PNG, "PNG");
                if (pngImage != null)
                    return (pngImage, pngFormat, pngSize);
            }

            // 优先尝试获取DIBV5格式（支持透明通道）
            if (IsClipboardFormatAvailable(CF_DIBV5))
            {
                var (dibv5Image, dibv5Format, dibv5Size) = GetImageFromFormat(CF_DIBV5, "DIBV5");
                if (dibv5Image != null)
                    return (dibv5Image, dibv5Format, dibv5Size);
            }

            // 然后尝试普通DIB格式
            if (IsClipboardFormatAvailable(CF_DIB))
            {
                var (dibImage, dibFormat, dibSize) = GetImageFromFormat(CF_DIB, "DIB");
                if (dibImage != null)
                    return (dibImage, dibFormat, dibSize);
            }

            // 最后尝试位图格式（可能透明通道丢失）
            if (IsClipboardFormatAvailable(CF_BITMAP))
            {
                // CF_DIB has already been tried by this point, so this step can only return the
                // placeholder path's result or nothing.
                var (bitmapImage, bitmapFormat, bitmapSize) = GetImageFromFormat(CF_BITMAP, "BITMAP");
                if (bitmapImage != null)
                    return (bitmapImage, bitmapFormat, bitmapSize);
            }

            // An empty tag with a null image and a size of zero is the "no image" result, and the
            // catch below gives the same.
            return (null, string.Empty, 0);
        }
        catch (Exception)
        {
            return (null, string.Empty, 0);
        }
    }

    // 设置图片
    public static bool SetImage(Bitmap bitmap)
    {
        // The clipboard must already be open (see AcquireClipboard). It is emptied first, so a
        // later failure leaves it empty instead of restoring the old contents.
        if (bitmap == null)
            return false;

        // hGlobal is zero until allocation and is set back to zero once the clipboard takes the
        // block. The finally call therefore frees it only on the paths where ownership was not
        // handed over.
        IntPtr hGlobal = IntPtr.Zero;

        try
        {
            // 清空剪贴板
            if (!EmptyClipboard())
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // 将Avalonia的Bitmap转换为PNG格式的byte数组
            using var ms = new MemoryStream();
            // Avalonia's Save writes PNG, so only the registered "PNG" format is set. Readers that
            // accept only CF_DIB or CF_BITMAP will not find an image.
            bitmap.Save(ms);
            // The encoded bytes are copied into global memory below. Their length sets the size of
            // the block, so there is no padding or terminator.
            var pngData = ms.ToArray();

            // 使用PNG格式直接保留透明通道
            hGlobal = GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT, (nuint)pngData.Length);
            // EmptyClipboard has already run, so every early return from here on leaves the
            // clipboard empty.
            if (hGlobal == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // If the lock fails, the method returns with hGlobal still set, and the finally block
            // frees the allocation.
            var pGlobal = GlobalLock(hGlobal);
            if (pGlobal == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            try
            {
                // 复制PNG数据
                Marshal.Copy(pngData, 0, pGlobal, pngData.Length);
            }
            finally
            {
                // The block must be unlocked before SetClipboardData, because once it is set the
                // clipboard owns it and this code no longer touches it.
                GlobalUnlock(hGlobal);
            }

            // 直接使用PNG格式的剪贴板数据，保留完整的透明通道信息
            var pngHandle = SetClipboardData(CF_PNG, hGlobal);
            // On failure the clipboard has not taken the block, so hGlobal is left set and the
            // finally block frees it.
            if (pngHandle == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // 数据已成功添加到剪贴板，不需要释放hGlobal
            hGlobal = IntPtr.Zero;

            return true;
        }
        catch (Exception)
        {
            // Exceptions, for example from bitmap.Save, turn into false. The finally block still
            // runs and frees any block that was allocated.
            return false;
        }
        finally
        {
            // 仅在设置剪贴板失败时释放内存
            SafeFreeMemory(ref hGlobal);
        }
    }

    #endregion

    #region 文本操作

    // 根据剪贴板格式直接获取和处理文本数据
    private static string? GetTextFromFormat(uint format, bool isUnicode)
    {
        // The handle belongs to the clipboard and is never freed here. A null result means the
        // format could not be fetched, locked or decoded.
        var handle = GetClipboardData(format);
        if (handle == IntPtr.Zero)
        {
            int getDataError = Marshal.GetLastWin32Error();
            return null;
        }

        // Decoding reads from the locked pointer up to the first null terminator, so the text ends
        // at the first zero byte, or at the first zero UTF-16 unit for Unicode. Bytes after it in
        // the block are ignored.
        IntPtr ptr = GlobalLock(handle);
        if (ptr == IntPtr.Zero)
        {
            int lockError = Marshal.GetLastWin32Error();
            return null;
        }

        try
        {
            // 根据格式类型直接进行解码
            // The HTML format is UTF-8 whatever the system code page.
            return isUnicode
                ? Marshal.PtrToStringUni(ptr)
                : format == CF_HTML ? Marshal.PtrToStringUTF8(ptr) : Marshal.PtrToStringAnsi(ptr);
        }
        catch (Exception)
        {
            // 解码失败返回null
            return null;
        }
        finally
        {
            // The lock is released on every path, including a decode failure, so the clipboard's
            // block is never left locked.
            GlobalUnlock(handle);
        }
    }

    // 获取剪贴板中所有可用的文本格式
    public static Dictionary<ETextFormat, string> GetAllRichTextFormats()
    {
        // Each key appears at most once. A format that is missing, cannot be read or decodes to
        // null, empty or whitespace is simply left out, so an empty dictionary means no usable
        // text.
        var result = new Dictionary<ETextFormat, string>();

        try
        {
            // RTF格式 - 直接处理其原始格式
            if (IsClipboardFormatAvailable(CF_RTF))
            {
                // RTF goes through the ANSI path, so its bytes are decoded with the process's ANSI
                // code page.
                var rtfData = GetTextFromFormat(CF_RTF, false);
                if (!string.IsNullOrWhiteSpace(rtfData))
                {
                    result[ETextFormat.Rtf] = rtfData;
                }
            }

            // HTML格式 - 保持其原始格式
            if (IsClipboardFormatAvailable(CF_HTML))
            {
                var htmlData = GetTextFromFormat(CF_HTML, false);
                if (!string.IsNullOrWhiteSpace(htmlData))
                {
                    result[ETextFormat.Html] = htmlData;
                }
            }

            // 纯文本 - 优先使用Unicode，否则获取ANSI
            if (IsClipboardFormatAvailable(CF_UNICODETEXT))
            {
                // Unicode text is preferred. CF_TEXT is read only when CF_UNICODETEXT is not
                // listed at all, not when it is listed but fails to read.
                var textData = GetTextFromFormat(CF_UNICODETEXT, true);
                if (!string.IsNullOrWhiteSpace(textData))
                {
                    result[ETextFormat.Plain] = textData;
                }
            }
            else if (IsClipboardFormatAvailable(CF_TEXT))
            {
                var textData = GetTextFromFormat(CF_TEXT, false);
                if (!string.IsNullOrWhiteSpace(textData))
                {
                    result[ETextFormat.Plain] = textData;
                }
            }

            return result;
        }
        catch (Exception)
        {
            // Entries already gathered before an exception are still returned, so a partial
            // dictionary can come back.
            return result;
        }
    }

    // 将所有文本格式设置到剪贴板
    public static bool SetAllRichTextFormats(Dictionary<ETextFormat, string> formatData)
    {
        // An empty dictionary returns false before EmptyClipboard, so the current clipboard
        // contents are left alone.
        if (formatData == null || formatData.Count == 0)
            return false;

        // 用于存储已分配的内存
        var allocatedMemory = new List<IntPtr>();

        // Every GlobalAlloc result is recorded in allocatedMemory and removed only once
        // SetClipboardData accepts it. The finally block frees whatever remains, so every block is
        // either owned by the clipboard or freed.
        try
        {
            // 清空剪贴板
            if (!EmptyClipboard())
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // The result is true when at least one format was stored, even if others failed;
            // callers cannot tell a partial write from a full one.
            bool anySuccess = false;

            // 添加所有可用格式
            foreach (var (format, text) in formatData)
            {
                // Whitespace-only entries are skipped, so a dictionary holding only such entries
                // empties the clipboard and returns false.
                if (string.IsNullOrWhiteSpace(text))
                    continue;

                uint clipboardFormat;

                // Entries are written in the dictionary's enumeration order, and each ETextFormat
                // key can appear only once, so no format is set twice.
                switch (format)
                {
                    case ETextFormat.Rtf:
                        clipboardFormat = CF_RTF;
                        break;
                    case ETextFormat.Html:
                        clipboardFormat = CF_HTML;
                        break;
                    case ETextFormat.Plain:
                        // 同时设置Unicode和ANSI纯文本格式
                        // Unicode
                        var unicodeBytes = System.Text.Encoding.Unicode.GetBytes(text + '\0');
                        // The UTF-16 bytes include the added terminator. For example, "ab" becomes
                        // 6 bytes: two characters and one null, 2 bytes each.
                        var hGlobalUnicode = GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT, (nuint)unicodeBytes.Length);
                        if (hGlobalUnicode != IntPtr.Zero)
                        {
                            // The handle is recorded before the lock is tried, so a lock failure
                            // or a rejected SetClipboardData leaves it in the list to be freed.
                            allocatedMemory.Add(hGlobalUnicode);
                            var pGlobalUnicode = GlobalLock(hGlobalUnicode);
                            if (pGlobalUnicode != IntPtr.Zero)
                            {
                                try
                                {
                                    Marshal.Copy(unicodeBytes, 0, pGlobalUnicode, unicodeBytes.Length);
                                }
                                finally
                                {
                                    GlobalUnlock(hGlobalUnicode);
                                }

                                var unicodeHandle = SetClipboardData(CF_UNICODETEXT, hGlobalUnicode);
                                if (unicodeHandle != IntPtr.Zero)
                                {
                                    // 数据成功放入剪贴板，不再需要释放
                                    allocatedMemory.Remove(hGlobalUnicode);
                                    anySuccess = true;
                                }
                            }
                        }

                        // ANSI
                        var ansiBytes = GetSystemAnsiEncoding().GetBytes(text + '\0');
                        // The same text is written a second time as CF_TEXT in the system ANSI
                        // code page. Characters that code page cannot show are replaced by the
                        // encoder's fallback, while the Unicode copy keeps them.
                        var hGlobalAnsi = GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT, (nuint)ansiBytes.Length);
                        if (hGlobalAnsi != IntPtr.Zero)
                        {
                            allocatedMemory.Add(hGlobalAnsi);
                            var pGlobalAnsi = GlobalLock(hGlobalAnsi);
                            if (pGlobalAnsi != IntPtr.Zero)
                            {
                                try
                                {
                                    Marshal.Copy(ansiBytes, 0, pGlobalAnsi, ansiBytes.Length);
                                }
                                finally
                                {
                                    GlobalUnlock(hGlobalAnsi);
                                }

                                var ansiHandle = SetClipboardData(CF_TEXT, hGlobalAnsi);
                                if (ansiHandle != IntPtr.Zero)
                                {
                                    // 数据成功放入剪贴板，不再需要释放
                                    allocatedMemory.Remove(hGlobalAnsi);
                                    anySuccess = true;
                                }
                            }
                        }

                        // Plain text writes its own two formats above, so it skips the shared
                        // RTF/HTML path below, which handles only one format per entry.
                        continue; // 继续下一个格式
                    default:
                        // Keys other than Rtf, Html and Plain are skipped without touching the
                        // clipboard or counting as success.
                        continue; // 跳过不支持的格式
                }

                // 根据格式准备编码
                byte[] textBytes;
                // Only RTF and HTML reach this point, since Plain and unknown formats already
                // continued inside the switch; the else branch is a guard.
                if (clipboardFormat == CF_RTF || clipboardFormat == CF_HTML)
                {
                    // RTF使用ANSI编码
                    // The HTML format is UTF-8 whatever the system code page.
                    textBytes = clipboardFormat == CF_HTML ? System.Text.Encoding.UTF8.GetBytes(text) : GetSystemAnsiEncoding().GetBytes(text);
                }
                else
                {
                    continue;
                }

                // 分配内存
                var hGlobal = GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT, (nuint)(textBytes.Length + 1)); // +1 for null terminator
                // The block gets one byte more than the encoded text, for the terminator. For
                // example, "{\rtf1}" is 7 ANSI bytes and gets an 8-byte block.
                if (hGlobal == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    continue; // 尝试其他格式
                }

                // 为了可能的内存释放跟踪
                allocatedMemory.Add(hGlobal);

                // 锁定内存并复制数据
                var pGlobal = GlobalLock(hGlobal);
                // A handle that cannot be locked stays in allocatedMemory and is freed in the
                // finally block. The loop goes on to the next entry.
                if (pGlobal == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    continue; // 尝试其他格式
                }

                try
                {
                    // 复制文本数据
                    Marshal.Copy(textBytes, 0, pGlobal, textBytes.Length);
                    // 添加null终止符
                    Marshal.WriteByte(pGlobal + textBytes.Length, 0);
                }
                finally
                {
                    // The block is unlocked before SetClipboardData, so nothing still holds a lock
                    // on it when the clipboard takes it.
                    GlobalUnlock(hGlobal);
                }

                // 设置数据到剪贴板 - 将剪贴板所有权转移给系统
                var handle = SetClipboardData(clipboardFormat, hGlobal);
                // A rejected block stays listed for freeing, and the remaining entries are still
                // tried.
                if (handle == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    continue; // 尝试其他格式
                }

                // 数据成功放入剪贴板，从我们的释放列表中移除
                allocatedMemory.Remove(hGlobal);
                anySuccess = true;
            }

            // EmptyClipboard has already run, so false here can mean the clipboard was left empty.
            return anySuccess;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            // 释放所有未成功转移到剪贴板的内存
            foreach (var hGlobal in allocatedMemory.Where(hGlobal => hGlobal != IntPtr.Zero))
            {
                // Only blocks the clipboard did not accept are left in the list, so this never
                // frees memory the clipboard owns.
                GlobalFree(hGlobal);
            }
        }
    }

    #endregion

    #region 文件操作

    // 文件拖放操作结构
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DROPFILES
    {
        /// <summary>
        /// pFiles is the byte offset from the start of the structure to the first path. The writers
        /// below set it to the structure's own size, so the paths follow it directly.
        /// </summary>
        public uint pFiles;
        public int x;
        public int y;
        /// <summary>
        /// Default marshalling turns each bool field into a 4-byte Win32 BOOL. With the three
        /// 4-byte integers, the structure is 20 bytes, the size Marshal.SizeOf returns below.
        /// </summary>
        public bool fNC;
        public bool fWide;
    }

    // 获取剪贴板中的文件列表
    public static List<string> GetFiles()
    {
        // The list is returned empty on every failure path, so callers cannot tell "no files" from
        // an error.
        var result = new List<string>();

        try
        {
            if (!IsClipboardFormatAvailable(CF_HDROP))
                return result;

            // DragQueryFile works on the HDROP handle directly, so unlike the other readers this
            // one does not lock the block.
            var handle = GetClipboardData(CF_HDROP);
            if (handle == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                return result;
            }

            // 获取文件数量
            uint count = DragQueryFile(handle, uint.MaxValue, null, 0);
            // Passing uint.MaxValue as the index asks DragQueryFile for the number of paths
            // instead of a path.
            if (count == 0)
                return result;

            for (uint i = 0; i < count; i++)
            {
                try
                {
                    // 获取文件名长度，添加错误处理
                    uint length = DragQueryFile(handle, i, null, 0);
                    // With a null buffer, DragQueryFile returns the length of the path in
                    // characters, without the terminator. A zero length skips that entry.
                    if (length == 0)
                        continue;

                    // 分配足够的字符串缓冲区
                    var buffer = new System.Text.StringBuilder((int)length + 1);
                    // The buffer gets one extra character for the terminator. For example,
                    // "C:\a.txt" has 8 characters, so it gets a capacity of 9 and a cch of 9.
                    uint copied = DragQueryFile(handle, i, buffer, length + 1);
                    // copied is unsigned, so this check only skips the case where it equals zero.
                    if (copied <= 0)
                        continue;

                    // 获取文件路径
                    var filePath = buffer.ToString();
                    // An exception for one path is caught inside the loop, so the other paths are
                    // still collected.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        result.Add(filePath);
                    }
                }
                catch (Exception)
                {
                    // 继续尝试获取其他文件
                }
            }

            return result;
        }
        catch (Exception)
        {
            return result;
        }
    }

    // 设置文件到剪贴板
    public static bool SetFiles(string[] filePaths)
    {
        // Null or empty input returns false before the clipboard is touched.
        if (filePaths == null || filePaths.Length == 0)
            return false;

        // 过滤并验证所有文件路径
        var validPaths = filePaths.Where(path =>
            !string.IsNullOrEmpty(path) &&
            (File.Exists(path) || Directory.Exists(path))).ToArray();

        // Empty strings and paths that are neither an existing file nor a directory are dropped
        // silently. For example, ["C:\a.txt", "", "missing"] writes only C:\a.txt, if that file
        // exists. If none remain, the clipboard is left as it is.
        if (validPaths.Length == 0)
            return false;

        // 尝试多次，从不同窗口句柄出发
        for (int attempt = 0; attempt < 3; attempt++)
        {
            // 尝试设置文件
            bool success = SetFilesInternal(validPaths);

            // A write counts only after VerifyFilesOnClipboard reads at least one path back.
            // Otherwise the loop tries again, up to three attempts, each of which empties the
            // clipboard again.
            if (success)
            {
                // 验证是否成功添加
                if (VerifyFilesOnClipboard())
                {
                    return true;
                }
            }

            // 如果第一次失败，尝试使用其他窗口句柄
            if (attempt == 0 && !success && SetFilesWithAlternativeHandles(validPaths))
            {
                // The alternative write is tried at most once: on the first attempt, and only when
                // SetFilesInternal returned false. Later attempts use SetFilesInternal alone.
                if (VerifyFilesOnClipboard())
                {
                    return true;
                }
            }
        }

        // After three failed attempts the clipboard may be empty, since every attempt starts with
        // EmptyClipboard.
        return false;
    }

    // 内部方法：尝试用指定参数设置文件
    private static bool SetFilesInternal(string[] validPaths)
    {
        // hGlobal is zeroed once SetClipboardData accepts the block, so the finally block frees
        // memory only when the handover did not happen.
        IntPtr hGlobal = IntPtr.Zero;

        try
        {
            // 清空剪贴板
            if (!EmptyClipboard())
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // 计算所需内存大小
            var dropFilesSize = Marshal.SizeOf<DROPFILES>();

            // 计算所有文件路径的总字符数+每个文件路径的null字符+末尾双null
            var filesTotalSize = validPaths.Sum(path => (path.Length + 1) * 2); // Unicode字符需要2字节

            // 总内存大小 = DROPFILES结构大小 + 所有文件路径 + 末尾双null (2字节)
            int totalSize = dropFilesSize + filesTotalSize + 2;

            // 分配内存
            hGlobal = GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT | GMEM_DDESHARE, (nuint)totalSize);
            // The block holds the DROPFILES header, each path as UTF-16 with its own terminator,
            // and a final 2-byte null. For example, "C:\a" and "D:\bc" give (5*2)+(6*2) = 22
            // bytes, so the total is 20 + 22 + 2 = 44 bytes.
            if (hGlobal == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // 锁定内存以获取指针
            IntPtr pGlobal = GlobalLock(hGlobal);
            // A failed lock returns with hGlobal still set, so the finally block frees it.
            if (pGlobal == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // fWide marks the paths as UTF-16, which matches the Encoding.Unicode bytes written
            // after the header.
            try
            {
                // 使用硬编码的值 - DROPFILES结构的fWide字段需要设为true才能正确使用Unicode
                var dropFiles = new DROPFILES
                {
                    pFiles = (uint)dropFilesSize,  // 文件列表的偏移量
                    x = 0,
                    y = 0,
                    fNC = false,
                    fWide = true  // 明确指定使用Unicode
                };

                // 写入DROPFILES结构
                Marshal.StructureToPtr(dropFiles, pGlobal, false);

                // 计算文件列表的起始位置
                var filesPtr = IntPtr.Add(pGlobal, dropFilesSize);

                // 写入每个文件路径
                int offset = 0;
                // Each path is written with its own terminator, right after the previous one.
                // Their lengths add up to filesTotalSize, so the final write lands exactly on the
                // last 2 bytes of the block.
                foreach (var path in validPaths)
                {
                    // 转换为UTF-16编码字节
                    var pathBytes = System.Text.Encoding.Unicode.GetBytes(path + '\0');

                    // 复制到指定位置
                    var pathPtr = IntPtr.Add(filesPtr, offset);
                    Marshal.Copy(pathBytes, 0, pathPtr, pathBytes.Length);

                    // offset moves by the full byte length including the terminator, so each path
                    // starts directly after the previous one's null.
                    offset += pathBytes.Length;
                }

                // 写入双null终止符
                Marshal.WriteInt16(IntPtr.Add(filesPtr, offset), 0);
            }
            finally
            {
                // 解锁内存
                GlobalUnlock(hGlobal);
            }

            // 将内存块放入剪贴板
            var handle = SetClipboardData(CF_HDROP, hGlobal);
            // A rejected block is left in hGlobal and freed in the finally block.
            if (handle == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            // 成功后不释放内存，由系统接管
            hGlobal = IntPtr.Zero;

            return true;
        }
        catch (Exception)
        {
            // Exceptions, for example from the marshalling calls, turn into false, and any
            // allocated block is still freed.
            return false;
        }
        finally
        {
            // 仅在设置剪贴板失败时释放内存
            SafeFreeMemory(ref hGlobal);
        }
    }

    // 使用替代窗口句柄尝试设置文件
    private static bool SetFilesWithAlternativeHandles(string[] validPaths)
    {
        // 尝试使用前台窗口
        var hwnd = GetForegroundWindow();
        // Apart from requiring a foreground window, the steps below build and set the same
        // DROPFILES block as SetFilesInternal, without reading the Win32 error codes.
        if (hwnd == IntPtr.Zero)
            return false;

        IntPtr hGlobal = IntPtr.Zero;

        try
        {
            // 清空剪贴板
            if (!EmptyClipboard())
                return false;

            // 计算所需内存大小
            var dropFilesSize = Marshal.SizeOf<DROPFILES>();
            var filesTotalSize = validPaths.Sum(path => (path.Length + 1) * 2);
            int totalSize = dropFilesSize + filesTotalSize + 2;

            // 分配内存
            hGlobal = GlobalAlloc(GMEM_MOVEABLE | GMEM_ZEROINIT | GMEM_DDESHARE, (nuint)totalSize);
            // The allocation and lock checks match SetFilesInternal: hGlobal stays set on failure,
            // so SafeFreeMemory frees it in the finally block.
            if (hGlobal == IntPtr.Zero)
                return false;

            IntPtr pGlobal = GlobalLock(hGlobal);
            if (pGlobal == IntPtr.Zero)
                return false;

            try
            {
                // 写入DROPFILES结构
                var dropFiles = new DROPFILES
                {
                    pFiles = (uint)dropFilesSize,
                    x = 0,
                    y = 0,
                    fNC = false,
                    fWide = true
                };

                Marshal.StructureToPtr(dropFiles, pGlobal, false);

                // 计算文件列表的起始位置
                var filesPtr = IntPtr.Add(pGlobal, dropFilesSize);

                // 写入每个文件路径
                int offset = 0;
                foreach (var path in validPaths)
                {
                    var pathBytes = System.Text.Encoding.Unicode.GetBytes(path + '\0');
                    var pathPtr = IntPtr.Add(filesPtr, offset);
                    Marshal.Copy(pathBytes, 0, pathPtr, pathBytes.Length);
                    offset += pathBytes.Length;
                }

                // 写入双null终止符
                Marshal.WriteInt16(IntPtr.Add(filesPtr, offset), 0);
            }
            finally
            {
                GlobalUnlock(hGlobal);
            }

            // 将内存块放入剪贴板
            var handle = SetClipboardData(CF_HDROP, hGlobal);
            // On success ownership passes to the clipboard, and hGlobal is cleared so the finally
            // block does not free it.
            if (handle == IntPtr.Zero)
                return false;

            // 成功后不释放内存，由系统接管
            hGlobal = IntPtr.Zero;

            return true;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            SafeFreeMemory(ref hGlobal);
        }
    }

    // 验证文件是否已成功添加到剪贴板
    private static bool VerifyFilesOnClipboard()
    {
        // The format check is made first, so GetFiles runs only when an HDROP is listed.
        if (!IsClipboardFormatAvailable(CF_HDROP))
            return false;

        // At least one readable path is enough to pass. The paths read back are not compared with
        // the ones that were written.
        var files = GetFiles();
        return files.Count > 0;
    }

    #endregion

    // 清空剪贴板
    public static bool Clear()
    {
        // EmptyClipboard works only while this thread has the clipboard open, so Clear returns
        // false if AcquireClipboard has not succeeded first.
        try
        {
            if (!EmptyClipboard())
            {
                int error = Marshal.GetLastWin32Error();
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // 检查剪贴板是否包含文本
    public static bool HasText()
    {
        // RTF counts as text, but HTML alone does not, even though GetAllRichTextFormats would
        // read it.
        return IsClipboardFormatAvailable(CF_TEXT) ||
               IsClipboardFormatAvailable(CF_UNICODETEXT) ||
               IsClipboardFormatAvailable(CF_RTF);
    }

    // 检查剪贴板是否包含文件
    public static bool HasFiles() => IsClipboardFormatAvailable(CF_HDROP);

    // 检查剪贴板是否包含图像
    public static bool HasImage() => IsClipboardFormatAvailable(CF_BITMAP) ||
                                     IsClipboardFormatAvailable(CF_DIB) ||
                                     IsClipboardFormatAvailable(CF_DIBV5) ||
                                     IsClipboardFormatAvailable(CF_PNG);

    // 安全关闭剪贴板
    public static void SafeCloseClipboard()
    {
        // A failed close, for example when the clipboard was not open, is ignored, so this can be
        // called after any attempt to acquire the clipboard.
        try
        {
            // 安全关闭剪贴板
            if (!CloseClipboard())
            {
                int error = Marshal.GetLastWin32Error();
            }
        }
        catch (Exception)
        {
            // 关闭剪贴板失败
        }
    }

    // 安全释放内存资源的辅助方法
    private static void SafeFreeMemory(ref IntPtr hMem)
    {
        // Both failure paths and the success path meet here; callers zero their handle once
        // SetClipboardData succeeds, so only memory the clipboard did not take is freed. The ref
        // parameter is reset to zero even if GlobalFree throws, so a second call does nothing.
        if (hMem == IntPtr.Zero)
            return;

        // Exceptions from GlobalFree are swallowed, so this cleanup never throws out of a finally
        // block.
        try
        {
            GlobalFree(hMem);
        }
        catch (Exception)
        {
        }
        finally
        {
            // Clearing the caller's variable keeps a later cleanup from freeing the same block
            // twice.
            hMem = IntPtr.Zero;
        }
    }

    // 获取剪贴板访问权限，首先尝试使用应用窗口句柄
    public static bool AcquireClipboard()
    {
        // 首先尝试使用应用窗口句柄而非NULL
        if (OpenClipboard(Process.GetCurrentProcess().MainWindowHandle))
        {
            // MainWindowHandle is zero when the process has no main window, and then this first
            // call opens the clipboard with no owner, just like the fallback.
            return true;
        }

        // 如果失败，尝试使用NULL句柄
        if (OpenClipboard(IntPtr.Zero))
        {
            return true;
        }

        // 获取失败信息
        int errorCode = Marshal.GetLastWin32Error();
        // On failure the clipboard is not open, so callers should not expect the read or write
        // methods to work until a later call succeeds.
        return false;
    }

    // 带重试逻辑的剪贴板获取方法
    private static bool AcquireClipboardWithRetry()
    {
        // 尝试获取主窗口句柄
        var mainWindow = Process.GetCurrentProcess().MainWindowHandle;

        // 尝试获取前台窗口句柄
        var foregroundWindow = GetForegroundWindow();

        // 首先尝试关闭任何可能已经打开的剪贴板
        SafeCloseClipboard();

        // 尝试使用不同的窗口句柄打开剪贴板
        var handleAttempts = new[]
        {
            ("Main Window", mainWindow),
            ("Foreground Window", foregroundWindow),
            ("No Owner", IntPtr.Zero)
        };

        // 尝试5次
        for (int attempt = 0; attempt < 5; attempt++)
        {
            // Up to five rounds of three owners each gives at most 15 OpenClipboard calls, made
            // one after another with no wait between rounds. The first one that succeeds ends the
            // search.
            foreach (var (_, handle) in handleAttempts)
            {
                if (OpenClipboard(handle))
                {
                    return true;
                }
            }

            // 检查剪贴板被哪个窗口打开
            var openWindow = GetOpenClipboardWindow();
        }

        // SafeCloseClipboard ran before the attempts, so a failure here also leaves this thread's
        // clipboard closed.
        return false;
    }

    // 获取系统ANSI编码
    private static System.Text.Encoding GetSystemAnsiEncoding()
    {
        try
        {
            // GetACP returns the system ANSI code page id, which is then looked up as a .NET
            // encoding.
            var codePage = GetACP();
            // On .NET, most Windows code pages resolve here only if a code-page encoding provider
            // has been registered. Otherwise GetEncoding throws, and the catch falls back to
            // Encoding.Default, which is UTF-8 on .NET.
            return System.Text.Encoding.GetEncoding((int)codePage);
        }
        catch (Exception)
        {
            // 如果获取失败，回退到系统默认编码
            return System.Text.Encoding.Default;
        }
    }
}
