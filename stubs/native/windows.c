/* Stand-in for the Windows libraries that the launcher imports, one source built under four names
   (libuser32.dll.so, libdwmapi.dll.so, libkernel32.dll.so, libshell32.dll.so): one window handle
   with its style bits, the system menu's Close item (printed when its state changes), the DPI
   from the WINDOWS_DPI setting (default 96), the caption colour, process snapshots read from
   /proc, and ShellExecuteW, which prints the verb and target and returns 42. Output goes to
   standard error. */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define HWND_MAIN ((void *)0x1000)
#define HMENU_SYS ((void *)0x2000)

static unsigned int style = 0x00CF0000; /* WS_OVERLAPPEDWINDOW */
static int close_enabled = 1;

#define SAY(...) (fprintf(stderr, __VA_ARGS__), fflush(stderr))

void *GetActiveWindow(void) { return HWND_MAIN; }

unsigned int GetWindowLong(void *hwnd, int index) { (void)hwnd; return index == -16 ? style : 0; }

unsigned int SetWindowLong(void *hwnd, int index, unsigned int value)
{
    (void)hwnd;
    unsigned int old = style;
    if (index == -16 && value != style) {
        style = value;
        SAY("[user32] window style 0x%08X\n", style);
    }
    return old;
}

int GetDpiForWindow(void *hwnd)
{
    (void)hwnd;
    const char *v = getenv("WINDOWS_DPI");
    return v ? atoi(v) : 96;
}

int IsZoomed(void *hwnd) { (void)hwnd; return 0; }
int ShowWindow(void *hwnd, int cmd) { (void)hwnd; (void)cmd; return 1; }

int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, unsigned int flags)
{
    (void)hwnd; (void)after; (void)x; (void)y; (void)cx; (void)cy;
    SAY("[user32] SetWindowPos flags 0x%X\n", flags);
    return 1;
}

void *GetSystemMenu(void *hwnd, int revert) { (void)hwnd; (void)revert; return HMENU_SYS; }

/* SC_CLOSE with MF_GRAYED (1) disables the window's close button. */
int EnableMenuItem(void *menu, int id, int flags)
{
    (void)menu;
    int old = close_enabled ? 0 : 1;
    if (id == 0xF060) {
        int enabled = (flags & 1) == 0;
        if (enabled != close_enabled) {
            close_enabled = enabled;
            SAY("[user32] close button %s\n", enabled ? "enabled" : "disabled");
        }
    }
    return old;
}

/* COLORREF is 0x00BBGGRR; printed as RRGGBB. */
int DwmSetWindowAttribute(void *hwnd, int attr, unsigned int *value, int size)
{
    (void)hwnd; (void)size;
    if (attr == 35) {
        unsigned int v = *value;
        unsigned int rgb = ((v & 0xFF) << 16) | (v & 0xFF00) | ((v >> 16) & 0xFF);
        SAY("[dwmapi] caption color %06X\n", rgb);
    }
    return 0;
}

typedef struct {
    uint32_t dwSize, cntUsage, th32ProcessID;
    void *th32DefaultHeapID;
    uint32_t th32ModuleID, cntThreads, th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} PROCESSENTRY32;

typedef struct { int count, pos; PROCESSENTRY32 *items; } snapshot_t;

void *CreateToolhelp32Snapshot(unsigned int flags, unsigned int pid)
{
    (void)flags; (void)pid;
    snapshot_t *s = calloc(1, sizeof *s);
    DIR *d = opendir("/proc");
    struct dirent *e;
    int cap = 0;
    while (d && (e = readdir(d))) {
        char *end;
        long p = strtol(e->d_name, &end, 10);
        if (*end || p <= 0) continue;
        char path[64], line[512];
        snprintf(path, sizeof path, "/proc/%ld/stat", p);
        FILE *f = fopen(path, "r");
        if (!f) continue;
        if (!fgets(line, sizeof line, f)) { fclose(f); continue; }
        fclose(f);
        char *l = strchr(line, '('), *r = strrchr(line, ')');
        if (!l || !r) continue;
        if (s->count == cap) { cap = cap ? cap * 2 : 64; s->items = realloc(s->items, cap * sizeof *s->items); }
        PROCESSENTRY32 *it = &s->items[s->count++];
        memset(it, 0, sizeof *it);
        it->dwSize = sizeof *it;
        it->th32ProcessID = (uint32_t)p;
        snprintf(it->szExeFile, sizeof it->szExeFile, "%.*s", (int)(r - l - 1), l + 1);
        char state;
        int ppid = 0;
        sscanf(r + 2, "%c %d", &state, &ppid);
        it->th32ParentProcessID = (uint32_t)ppid;
        it->cntThreads = 1;
    }
    if (d) closedir(d);
    return s;
}

static int next(void *h, PROCESSENTRY32 *e)
{
    snapshot_t *s = h;
    if (!s || s->pos >= s->count) return 0;
    *e = s->items[s->pos++];
    return 1;
}

int Process32First(void *h, PROCESSENTRY32 *e) { if (h) ((snapshot_t *)h)->pos = 0; return next(h, e); }
int Process32Next(void *h, PROCESSENTRY32 *e) { return next(h, e); }

int CloseHandle(void *h)
{
    snapshot_t *s = h;
    if (s) { free(s->items); free(s); }
    return 1;
}

/* A Mono process handle is not a Windows one, so the image name cannot be looked up. */
int QueryFullProcessImageName(void *h, int flags, uint16_t *name, int *size)
{
    (void)h; (void)flags; (void)name; (void)size;
    errno = 6; /* ERROR_INVALID_HANDLE */
    return 0;
}

static void narrow(const uint16_t *w, char *out, size_t n)
{
    size_t i = 0;
    for (; w && w[i] && i + 1 < n; i++) out[i] = w[i] < 128 ? (char)w[i] : '?';
    out[i] = 0;
}

void *ShellExecuteW(void *hwnd, const uint16_t *op, const uint16_t *file, const uint16_t *params, const uint16_t *dir, int show)
{
    (void)hwnd; (void)params; (void)dir; (void)show;
    char o[64], f[1024];
    narrow(op, o, sizeof o);
    narrow(file, f, sizeof f);
    SAY("[shell32] %s %s\n", o, f);
    return (void *)42;
}
