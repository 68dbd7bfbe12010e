/*
 * Stand-in for the Windows API (user32, kernel32, shell32, powrprof, advapi32) on machines without Windows.
 * It exports, with the behaviour Windows documents, each function the program calls through DllImport. The
 * clipboard (its formats, sequence number and owning process), the registry values and pending power events
 * live in files under one folder ($WINAPI_STUB_DIR, default /tmp/winapi-stub), so that a second process shares
 * them as on Windows. Window functions only keep what Windows would report (foreground window, window styles).
 * Built with -DWINCLIP it is also `winclip`, a command that copies onto that clipboard as another program
 * would, prints it, and raises suspend or resume for the running program (see README).
 */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
typedef int BOOL;
typedef uint32_t DWORD;
typedef uint32_t UINT;
typedef void *HANDLE;
typedef uint16_t WCHAR;

#define CF_TEXT 1
#define CF_DIB 8
#define CF_UNICODETEXT 13
#define CF_HDROP 15
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234

/* ---- shared folder ---- */

static void stub_path(char *out, size_t size, const char *relative)
{
    const char *root = getenv("WINAPI_STUB_DIR");
    snprintf(out, size, "%s/%s", root && *root ? root : "/tmp/winapi-stub", relative);
}

static void make_dirs(const char *path)
{
    char buffer[4096];
    snprintf(buffer, sizeof buffer, "%s", path);
    for (char *p = buffer + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(buffer, 0755); *p = '/'; }
    mkdir(buffer, 0755);
}

static unsigned char *read_file(const char *path, size_t *size)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long length = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc(length + 1);
    *size = fread(data, 1, length, f);
    fclose(f);
    return data;
}

/* Writes through a temporary file and a rename, so a reader never sees half a value. */
static int write_file(const char *path, const void *data, size_t size)
{
    char temp[4200];
    snprintf(temp, sizeof temp, "%s.%d.tmp", path, (int)getpid());
    FILE *f = fopen(temp, "wb");
    if (!f) return -1;
    fwrite(data, 1, size, f);
    fclose(f);
    return rename(temp, path);
}

static size_t utf16_to_utf8(const WCHAR *in, char *out, size_t out_size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < out_size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
    return n;
}

/* ---- kernel32: global memory ---- */

typedef struct { size_t size; unsigned char data[]; } global_block;

EXPORT HANDLE GlobalAlloc(UINT flags, size_t bytes)
{
    global_block *block = calloc(1, sizeof(global_block) + bytes + 2);
    if (block) block->size = bytes;
    return block;
}
EXPORT void *GlobalLock(HANDLE mem) { return mem ? ((global_block *)mem)->data : NULL; }
EXPORT BOOL GlobalUnlock(HANDLE mem) { return 0; }
EXPORT size_t GlobalSize(HANDLE mem) { return mem ? ((global_block *)mem)->size : 0; }
EXPORT HANDLE GlobalFree(HANDLE mem) { free(mem); return NULL; }
EXPORT UINT GetACP(void) { return 65001; }

/* ---- user32: clipboard ---- */

static int clipboard_lock = -1;
static intptr_t clipboard_owner;
static HANDLE handed_out[64];
static int handed_out_count;

static void clipboard_file(char *out, size_t size, const char *name)
{
    char relative[256];
    snprintf(relative, sizeof relative, "clipboard/%s", name);
    stub_path(out, size, relative);
}

static DWORD read_number(const char *name)
{
    char path[4096];
    size_t size;
    clipboard_file(path, sizeof path, name);
    unsigned char *data = read_file(path, &size);
    if (!data) return 0;
    data[size] = 0;
    DWORD value = (DWORD)strtoul((char *)data, NULL, 10);
    free(data);
    return value;
}

static void write_number(const char *name, uintptr_t value)
{
    char path[4096], text[32];
    clipboard_file(path, sizeof path, name);
    int length = snprintf(text, sizeof text, "%lu", (unsigned long)value);
    write_file(path, text, length);
}

static void next_sequence(void) { write_number("sequence", read_number("sequence") + 1); }

EXPORT DWORD GetClipboardSequenceNumber(void) { return read_number("sequence"); }

/* Only one process at a time has the clipboard open, as on Windows. */
EXPORT BOOL OpenClipboard(HANDLE owner)
{
    char path[4096];
    if (clipboard_lock >= 0) return 0;
    stub_path(path, sizeof path, "clipboard");
    make_dirs(path);
    clipboard_file(path, sizeof path, "lock");
    int fd = open(path, O_CREAT | O_RDWR, 0644);
    if (fd < 0) return 0;
    if (flock(fd, LOCK_EX | LOCK_NB) != 0) { close(fd); return 0; }
    clipboard_lock = fd;
    clipboard_owner = (intptr_t)owner;
    return 1;
}

EXPORT BOOL CloseClipboard(void)
{
    if (clipboard_lock < 0) return 0;
    for (int i = 0; i < handed_out_count; i++) free(handed_out[i]);
    handed_out_count = 0;
    flock(clipboard_lock, LOCK_UN);
    close(clipboard_lock);
    clipboard_lock = -1;
    return 1;
}

/* The new owner is the window given to OpenClipboard; with none, this process (the stand-in's window handle
   of a process is its id). */
EXPORT BOOL EmptyClipboard(void)
{
    char path[4096];
    if (clipboard_lock < 0) return 0;
    stub_path(path, sizeof path, "clipboard");
    DIR *dir = opendir(path);
    struct dirent *entry;
    while (dir && (entry = readdir(dir)))
        if (strncmp(entry->d_name, "format-", 7) == 0) {
            char file[4400];
            snprintf(file, sizeof file, "%s/%s", path, entry->d_name);
            unlink(file);
        }
    if (dir) closedir(dir);
    write_number("owner", clipboard_owner ? (uintptr_t)clipboard_owner : (uintptr_t)getpid());
    next_sequence();
    return 1;
}

EXPORT HANDLE SetClipboardData(UINT format, HANDLE mem)
{
    char path[4096], name[32];
    if (clipboard_lock < 0 || !mem) return NULL;
    snprintf(name, sizeof name, "format-%u", format);
    clipboard_file(path, sizeof path, name);
    global_block *block = mem;
    if (write_file(path, block->data, block->size) != 0) return NULL;
    next_sequence();
    free(mem); /* the system owns the memory now: its content lives in the shared file */
    return mem;
}

EXPORT BOOL IsClipboardFormatAvailable(UINT format)
{
    char path[4096], name[32];
    snprintf(name, sizeof name, "format-%u", format);
    clipboard_file(path, sizeof path, name);
    return access(path, F_OK) == 0;
}

EXPORT HANDLE GetClipboardData(UINT format)
{
    char path[4096], name[32];
    size_t size;
    if (clipboard_lock < 0) return NULL;
    snprintf(name, sizeof name, "format-%u", format);
    clipboard_file(path, sizeof path, name);
    unsigned char *data = read_file(path, &size);
    if (!data) return NULL;
    global_block *block = GlobalAlloc(0, size);
    memcpy(block->data, data, size);
    free(data);
    if (handed_out_count < 64) handed_out[handed_out_count++] = block;
    return block;
}

/* Registered formats get the same id in every process: a hash of the name in 0xC000..0xFFFF. */
EXPORT UINT RegisterClipboardFormat(const char *name)
{
    uint32_t hash = 2166136261u;
    for (; name && *name; name++) hash = (hash ^ (unsigned char)*name) * 16777619u;
    return 0xC000 + hash % 0x3FFF;
}

EXPORT HANDLE GetClipboardOwner(void) { return (HANDLE)(uintptr_t)read_number("owner"); }
EXPORT HANDLE GetOpenClipboardWindow(void) { return NULL; }

EXPORT DWORD GetWindowThreadProcessId(HANDLE window, DWORD *process_id)
{
    if (process_id) *process_id = (DWORD)(uintptr_t)window;
    return (DWORD)(uintptr_t)window;
}

/* ---- user32: windows (recorded only) ---- */

static HANDLE foreground;
static struct { HANDLE window; int index; int32_t value; } window_longs[64];
static int window_long_count;

EXPORT HANDLE GetForegroundWindow(void) { return foreground; }
EXPORT BOOL SetForegroundWindow(HANDLE window) { foreground = window; return window != NULL; }
EXPORT BOOL SetWindowPos(HANDLE window, HANDLE after, int x, int y, int cx, int cy, UINT flags) { return window != NULL; }

EXPORT int32_t GetWindowLong(HANDLE window, int index)
{
    for (int i = 0; i < window_long_count; i++)
        if (window_longs[i].window == window && window_longs[i].index == index) return window_longs[i].value;
    return 0;
}

EXPORT int32_t SetWindowLong(HANDLE window, int index, int32_t value)
{
    int32_t previous = GetWindowLong(window, index);
    int i = 0;
    while (i < window_long_count && !(window_longs[i].window == window && window_longs[i].index == index)) i++;
    if (i == 64) return 0;
    if (i == window_long_count) window_long_count++;
    window_longs[i].window = window;
    window_longs[i].index = index;
    window_longs[i].value = value;
    return previous;
}

/* ---- shell32 ---- */

typedef struct { DWORD pFiles; int32_t x, y; BOOL fNC, fWide; } DROPFILES;

EXPORT UINT DragQueryFile(HANDLE drop, UINT index, WCHAR *buffer, UINT size)
{
    if (!drop) return 0;
    global_block *block = drop;
    DROPFILES *header = (DROPFILES *)block->data;
    const WCHAR *name = (const WCHAR *)(block->data + header->pFiles);
    const WCHAR *end = (const WCHAR *)(block->data + block->size);
    UINT count = 0;
    while (name < end && *name) {
        size_t length = 0;
        while (name + length < end && name[length]) length++;
        if (count == index) {
            if (!buffer) return (UINT)length;
            size_t copied = length < size ? length : (size ? size - 1 : 0);
            memcpy(buffer, name, copied * sizeof(WCHAR));
            if (size) buffer[copied] = 0;
            return (UINT)copied;
        }
        count++;
        name += length + 1;
    }
    return index == 0xFFFFFFFF ? count : 0;
}
EXPORT UINT DragQueryFileW(HANDLE drop, UINT index, WCHAR *buffer, UINT size) { return DragQueryFile(drop, index, buffer, size); }

/* ---- advapi32: registry (values in files under registry/) ---- */

typedef struct { char path[2048]; } registry_key;

EXPORT long RegOpenKeyEx(HANDLE root, const WCHAR *sub_key, DWORD options, DWORD access, HANDLE *result)
{
    char sub[1024], relative[1200];
    if ((uintptr_t)root != 0x80000001u && (intptr_t)root != (intptr_t)(int32_t)0x80000001) return ERROR_FILE_NOT_FOUND;
    utf16_to_utf8(sub_key, sub, sizeof sub);
    for (char *p = sub; *p; p++) if (*p == '\\') *p = '/';
    snprintf(relative, sizeof relative, "registry/HKEY_CURRENT_USER/%s", sub);
    registry_key *key = calloc(1, sizeof(registry_key));
    stub_path(key->path, sizeof key->path, relative);
    make_dirs(key->path);
    *result = key;
    return ERROR_SUCCESS;
}

static void value_path(HANDLE key, const WCHAR *name, char *out, size_t size)
{
    char value[512];
    utf16_to_utf8(name, value, sizeof value);
    snprintf(out, size, "%s/%s", ((registry_key *)key)->path, *value ? value : "(Default)");
}

/* A value file holds its type (4 bytes) and then its data. */
EXPORT long RegQueryValueEx(HANDLE key, const WCHAR *name, DWORD *reserved, DWORD *type, unsigned char *data, DWORD *data_size)
{
    char path[4096];
    size_t size;
    value_path(key, name, path, sizeof path);
    unsigned char *content = read_file(path, &size);
    if (!content || size < 4) { free(content); return ERROR_FILE_NOT_FOUND; }
    DWORD length = (DWORD)(size - 4);
    long status = ERROR_SUCCESS;
    if (type) memcpy(type, content, 4);
    if (data && data_size && *data_size < length) status = ERROR_MORE_DATA;
    else if (data) memcpy(data, content + 4, length);
    if (data_size) *data_size = length;
    free(content);
    return status;
}

EXPORT long RegSetValueEx(HANDLE key, const WCHAR *name, DWORD reserved, DWORD type, const unsigned char *data, DWORD size)
{
    char path[4096];
    value_path(key, name, path, sizeof path);
    unsigned char *content = malloc(size + 4);
    memcpy(content, &type, 4);
    memcpy(content + 4, data, size);
    int result = write_file(path, content, size + 4);
    free(content);
    return result == 0 ? ERROR_SUCCESS : 5;
}

EXPORT long RegDeleteValue(HANDLE key, const WCHAR *name)
{
    char path[4096];
    value_path(key, name, path, sizeof path);
    return unlink(path) == 0 ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
}

EXPORT long RegCloseKey(HANDLE key) { free(key); return ERROR_SUCCESS; }
EXPORT long RegOpenKeyExW(HANDLE r, const WCHAR *s, DWORD o, DWORD a, HANDLE *k) { return RegOpenKeyEx(r, s, o, a, k); }
EXPORT long RegQueryValueExW(HANDLE k, const WCHAR *n, DWORD *r, DWORD *t, unsigned char *d, DWORD *s) { return RegQueryValueEx(k, n, r, t, d, s); }
EXPORT long RegSetValueExW(HANDLE k, const WCHAR *n, DWORD r, DWORD t, const unsigned char *d, DWORD s) { return RegSetValueEx(k, n, r, t, d, s); }
EXPORT long RegDeleteValueW(HANDLE k, const WCHAR *n) { return RegDeleteValue(k, n); }

/* ---- powrprof: suspend / resume (pending events in power/pending, one type a line) ---- */

typedef DWORD (*power_callback)(void *context, DWORD type, void *setting);
typedef struct { power_callback callback; void *context; } DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS;
typedef struct { DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS parameters; pthread_t thread; volatile int stop; } power_registration;

static void *power_watch(void *argument)
{
    power_registration *registration = argument;
    char path[4096], taken[4200];
    stub_path(path, sizeof path, "power/pending");
    snprintf(taken, sizeof taken, "%s.%d", path, (int)getpid());
    while (!registration->stop) {
        size_t size;
        unsigned char *events = rename(path, taken) == 0 ? read_file(taken, &size) : NULL;
        if (events) {
            unlink(taken);
            events[size] = 0;
            for (char *line = strtok((char *)events, "\n"); line; line = strtok(NULL, "\n"))
                registration->parameters.callback(registration->parameters.context, (DWORD)strtoul(line, NULL, 0), NULL);
            free(events);
        }
        usleep(100 * 1000);
    }
    return NULL;
}

EXPORT DWORD PowerRegisterSuspendResumeNotification(DWORD flags, DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS *recipient, HANDLE *handle)
{
    char path[4096];
    if (flags != 2 || !recipient || !handle) return 87; /* DEVICE_NOTIFY_CALLBACK only */
    stub_path(path, sizeof path, "power");
    make_dirs(path);
    power_registration *registration = calloc(1, sizeof(power_registration));
    registration->parameters = *recipient;
    pthread_create(&registration->thread, NULL, power_watch, registration);
    *handle = registration;
    return ERROR_SUCCESS;
}

EXPORT DWORD PowerUnregisterSuspendResumeNotification(HANDLE handle)
{
    power_registration *registration = handle;
    if (!registration) return 87;
    registration->stop = 1;
    pthread_join(registration->thread, NULL);
    free(registration);
    return ERROR_SUCCESS;
}

#ifdef WINCLIP
/* ---- winclip: another program's side of the clipboard, and the power button ---- */

static size_t utf8_to_utf16(const char *in, WCHAR *out)
{
    size_t n = 0;
    const unsigned char *s = (const unsigned char *)in;
    while (*s) {
        uint32_t c = *s++;
        if (c >= 0xF0) { c = ((c & 7) << 18) | ((s[0] & 0x3F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); s += 3; }
        else if (c >= 0xE0) { c = ((c & 15) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0) { c = ((c & 31) << 6) | (s[0] & 0x3F); s += 1; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 + (c >> 10); out[n++] = 0xDC00 + (c & 0x3FF); }
        else out[n++] = (WCHAR)c;
    }
    out[n] = 0;
    return n;
}

static void put(UINT format, const void *data, size_t size)
{
    HANDLE mem = GlobalAlloc(0, size);
    memcpy(GlobalLock(mem), data, size);
    SetClipboardData(format, mem);
}

static void put_text(UINT format, const char *text) { put(format, text, strlen(text) + 1); }

static void put_unicode(const char *text)
{
    WCHAR *wide = calloc(strlen(text) + 1, sizeof(WCHAR));
    size_t length = utf8_to_utf16(text, wide);
    put(CF_UNICODETEXT, wide, (length + 1) * sizeof(WCHAR));
    free(wide);
}

static void show(void)
{
    UINT rtf = RegisterClipboardFormat("Rich Text Format"), html = RegisterClipboardFormat("HTML Format");
    UINT png = RegisterClipboardFormat("PNG");
    HANDLE mem;
    if ((mem = GetClipboardData(CF_UNICODETEXT))) {
        char text[65536];
        utf16_to_utf8(GlobalLock(mem), text, sizeof text);
        printf("text: %s\n", text);
    }
    if ((mem = GetClipboardData(rtf))) printf("rtf: %s\n", (char *)GlobalLock(mem));
    if ((mem = GetClipboardData(html))) printf("html: %s\n", (char *)GlobalLock(mem));
    if ((mem = GetClipboardData(CF_HDROP))) {
        UINT count = DragQueryFile(mem, 0xFFFFFFFF, NULL, 0);
        for (UINT i = 0; i < count; i++) {
            WCHAR name[4096];
            char utf8[8192];
            DragQueryFile(mem, i, name, 4096);
            utf16_to_utf8(name, utf8, sizeof utf8);
            printf("file: %s\n", utf8);
        }
    }
    if ((mem = GetClipboardData(png))) printf("image: PNG, %zu bytes\n", GlobalSize(mem));
    printf("owner: %u, sequence: %u\n", (unsigned)(uintptr_t)GetClipboardOwner(), GetClipboardSequenceNumber());
}

static int raise_power_event(const char *type)
{
    char path[4096];
    stub_path(path, sizeof path, "power");
    make_dirs(path);
    stub_path(path, sizeof path, "power/pending");
    FILE *f = fopen(path, "a");
    if (!f) return 1;
    fprintf(f, "%s\n", type);
    fclose(f);
    return 0;
}

int main(int argc, char **argv)
{
    const char *command = argc > 1 ? argv[1] : "";
    if (!strcmp(command, "suspend")) return raise_power_event("4");   /* PBT_APMSUSPEND */
    if (!strcmp(command, "resume")) return raise_power_event("18");   /* PBT_APMRESUMEAUTOMATIC */

    int writes = !strcmp(command, "text") || !strcmp(command, "rtf") || !strcmp(command, "html")
                 || !strcmp(command, "files") || !strcmp(command, "image") || !strcmp(command, "dib");
    if (!writes && strcmp(command, "show")) {
        fprintf(stderr, "usage: winclip text TEXT | rtf RTF TEXT | html HTML TEXT | files PATH... | image FILE.png | dib FILE.bmp | show | suspend | resume\n");
        return 2;
    }

    /* The owner is the program that ran winclip, as the window of the copying program would be. */
    for (int attempt = 0; !OpenClipboard((HANDLE)(uintptr_t)getppid()); attempt++) {
        if (attempt == 100) { fprintf(stderr, "winclip: the clipboard is busy\n"); return 1; }
        usleep(20 * 1000);
    }
    if (!writes) { show(); CloseClipboard(); return 0; }
    EmptyClipboard();

    if (!strcmp(command, "text") && argc > 2) {
        put_unicode(argv[2]);
        put_text(CF_TEXT, argv[2]);
    } else if ((!strcmp(command, "rtf") || !strcmp(command, "html")) && argc > 3) {
        put_text(RegisterClipboardFormat(command[0] == 'r' ? "Rich Text Format" : "HTML Format"), argv[2]);
        put_unicode(argv[3]);
        put_text(CF_TEXT, argv[3]);
    } else if (!strcmp(command, "files") && argc > 2) {
        size_t size = sizeof(DROPFILES) + 2 * sizeof(WCHAR);
        char **paths = calloc(argc, sizeof(char *));
        for (int i = 2; i < argc; i++) {
            paths[i] = realpath(argv[i], NULL);
            if (!paths[i]) paths[i] = strdup(argv[i]);
            size += (strlen(paths[i]) + 1) * sizeof(WCHAR);
        }
        unsigned char *drop = calloc(1, size);
        DROPFILES header = { sizeof(DROPFILES), 0, 0, 0, 1 };
        memcpy(drop, &header, sizeof header);
        WCHAR *name = (WCHAR *)(drop + sizeof(DROPFILES));
        for (int i = 2; i < argc; i++) name += utf8_to_utf16(paths[i], name) + 1;
        put(CF_HDROP, drop, size);
        free(drop);
    } else if (!strcmp(command, "image") && argc > 2) {
        size_t size;
        unsigned char *png = read_file(argv[2], &size);
        if (!png) { fprintf(stderr, "winclip: can't read %s\n", argv[2]); CloseClipboard(); return 1; }
        put(RegisterClipboardFormat("PNG"), png, size);
        free(png);
    } else if (!strcmp(command, "dib") && argc > 2) {
        /* As a program that offers only CF_DIB: the bitmap file's data without its 14-byte file header. */
        size_t size;
        unsigned char *bmp = read_file(argv[2], &size);
        if (!bmp || size <= 14) { fprintf(stderr, "winclip: can't read %s\n", argv[2]); CloseClipboard(); return 1; }
        put(CF_DIB, bmp + 14, size - 14);
        free(bmp);
    } else {
        fprintf(stderr, "winclip: missing argument\n");
        CloseClipboard();
        return 2;
    }
    CloseClipboard();
    return 0;
}
#endif
