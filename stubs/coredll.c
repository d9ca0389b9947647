/*
 * Stand-in for Windows CE's coredll.dll, the host that every DllImport("coredll") of
 * WinCE.Common calls on a Honeywell handheld. Not the real thing: it keeps named events
 * in this process, and reads what the device holds from a text file (device.txt beside
 * this library, or the file that COREDLL_DEVICE names) so that the library's code can run
 * off Windows CE.
 * Strings are UTF-16 (uint16_t), BOOL is a 32-bit int, handles are pointer-sized.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef int BOOL;
typedef uint16_t WCHAR;
typedef void *HANDLE;

#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define MAX_OBJECTS 256
#define MAX_ENTRIES 64

enum { FREE, EVENT, PORT };

struct object {
    int kind, refs, manual, signalled;
    unsigned long pulsed; /* pulse_count at this event's last pulse */
    char *name;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static struct object objects[MAX_OBJECTS];
static unsigned long pulse_count;

/* the device, from its file */
static int loaded, n_ioctls, n_ports;
static struct { uint32_t code; char *value; } ioctls[MAX_ENTRIES];
static char *ports[MAX_ENTRIES], *oeminfo, *platform;
static int workarea[4], has_workarea;
static struct window { intptr_t id, parent; char *class, *title; int visible, topmost, cx, cy; } windows[MAX_ENTRIES];
static int n_windows;
static intptr_t foreground;

static void load_device(void)
{
    const char *path = getenv("COREDLL_DEVICE");
    char beside[4096], word[32], *line = NULL, *rest, *end;
    size_t size = 0;
    Dl_info self;
    FILE *f;
    if (loaded++)
        return;
    if (!path && dladdr((void *)load_device, &self)) {
        snprintf(beside, sizeof beside - 16, "%s", self.dli_fname);
        strcpy(strrchr(beside, '/') ? strrchr(beside, '/') + 1 : beside, "device.txt");
        path = beside;
    }
    if (!(f = fopen(path, "r")))
        return;
    while (getline(&line, &size, f) > 0) {
        int at = 0;
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '#' || sscanf(line, "%31s %n", word, &at) < 1)
            continue;
        rest = line + at;
        if (!strcmp(word, "ioctl") && n_ioctls < MAX_ENTRIES) {
            ioctls[n_ioctls].code = strtoul(rest, &end, 0);
            ioctls[n_ioctls++].value = strdup(end + strspn(end, " \t"));
        } else if (!strcmp(word, "port") && n_ports < MAX_ENTRIES)
            ports[n_ports++] = strdup(rest);
        else if (!strcmp(word, "oeminfo"))
            oeminfo = strdup(rest);
        else if (!strcmp(word, "platform"))
            platform = strdup(rest);
        else if (!strcmp(word, "workarea"))
            has_workarea = sscanf(rest, "%d %d %d %d", &workarea[0], &workarea[1], &workarea[2], &workarea[3]) == 4;
        else if (!strcmp(word, "window") && n_windows < MAX_ENTRIES) {
            struct window *w = &windows[n_windows];
            char class[256];
            at = 0;
            if (sscanf(rest, "%ld %ld %255s %n", &w->id, &w->parent, class, &at) == 3) {
                w->class = strdup(class);
                w->title = strdup(at ? rest + at : "");
                w->visible = 1;
                n_windows++;
            }
        }
    }
    free(line);
    fclose(f);
}

/* UTF-16 to a new UTF-8 string; NULL stays NULL */
static char *to_utf8(const WCHAR *s)
{
    size_t n = 0, i;
    char *out, *p;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    out = p = malloc(3 * n + 1);
    for (i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
            *p++ = 0xF0 | c >> 18;
            *p++ = 0x80 | (c >> 12 & 0x3F);
        } else if (c >= 0x800)
            *p++ = 0xE0 | c >> 12;
        else if (c >= 0x80)
            *p++ = 0xC0 | c >> 6;
        if (c >= 0x800)
            *p++ = 0x80 | (c >> 6 & 0x3F);
        *p++ = c < 0x80 ? c : (0x80 | (c & 0x3F));
    }
    *p = 0;
    return out;
}

/* UTF-8 to a new UTF-16 string with its NUL; count gets its length in chars, NUL included */
static WCHAR *to_utf16(const char *s, int *count)
{
    const unsigned char *p = (const unsigned char *)s;
    WCHAR *out = malloc(2 * (strlen(s) + 1)), *q = out;
    while (*p) {
        unsigned c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        while (more-- > 0 && (*p & 0xC0) == 0x80)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            *q++ = 0xD800 | c >> 10;
            c = 0xDC00 | (c & 0x3FF);
        }
        *q++ = c;
    }
    *q++ = 0;
    *count = q - out;
    return out;
}

/* text with its NUL into buf, at most len chars; its length */
static int copy_text(WCHAR *buf, int len, const char *s)
{
    int n;
    WCHAR *text;
    if (len <= 0)
        return 0;
    text = to_utf16(s ? s : "", &n);
    n = n < len ? n : len;
    memcpy(buf, text, 2 * n);
    buf[n - 1] = 0;
    free(text);
    return n - 1;
}

static struct window *window_of(intptr_t h)
{
    int i;
    for (i = 0; i < n_windows; i++)
        if (h && windows[i].id == h)
            return &windows[i];
    return NULL;
}

static struct object *object_of(HANDLE h, int kind)
{
    intptr_t i = (intptr_t)h - 1;
    if (i < 0 || i >= MAX_OBJECTS || objects[i].kind == FREE)
        return NULL;
    return kind == FREE || objects[i].kind == kind ? &objects[i] : NULL;
}

/* a free object of this kind, as its handle, taken in turn so that a closed handle isn't soon reused; 0 when all are taken */
static HANDLE new_object(int kind)
{
    static int last;
    int n, i;
    for (n = 0; n < MAX_OBJECTS; n++)
        if (objects[i = (last + n + 1) % MAX_OBJECTS].kind == FREE) {
            last = i;
            memset(&objects[i], 0, sizeof objects[i]);
            objects[i].kind = kind;
            objects[i].refs = 1;
            return (HANDLE)(intptr_t)(i + 1);
        }
    return 0;
}

HANDLE CreateEventW(void *attrs, BOOL manualReset, BOOL initialState, const WCHAR *name)
{
    char *utf8 = to_utf8(name);
    HANDLE h = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; utf8 && i < MAX_OBJECTS && !h; i++)
        if (objects[i].kind == EVENT && objects[i].name && !strcmp(objects[i].name, utf8)) {
            objects[i].refs++;
            h = (HANDLE)(intptr_t)(i + 1);
        }
    if (h)
        free(utf8);
    else if ((h = new_object(EVENT))) {
        struct object *e = object_of(h, EVENT);
        e->manual = manualReset;
        e->signalled = initialState;
        e->name = utf8;
    }
    pthread_mutex_unlock(&lock);
    return h;
}

BOOL EventModify(HANDLE h, int op)
{
    struct object *e;
    pthread_mutex_lock(&lock);
    if ((e = object_of(h, EVENT))) {
        if (op == 1)
            e->pulsed = ++pulse_count;
        e->signalled = op == 3;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return e != NULL;
}

uint32_t WaitForMultipleObjects(uint32_t n, HANDLE *handles, BOOL waitAll, uint32_t ms)
{
    unsigned long since;
    struct timespec deadline;
    uint32_t i, result = WAIT_TIMEOUT;
    int timedout = 0;
    long nsec;
    clock_gettime(CLOCK_REALTIME, &deadline);
    nsec = deadline.tv_nsec + ms % 1000 * 1000000L;
    deadline.tv_sec += ms / 1000 + nsec / 1000000000L;
    deadline.tv_nsec = nsec % 1000000000L;
    pthread_mutex_lock(&lock);
    since = pulse_count;
    for (;;) {
        for (i = 0; i < n; i++) {
            struct object *e = object_of(handles[i], EVENT);
            if (waitAll || !e) {
                result = WAIT_FAILED;
                break;
            }
            if (e->signalled || e->pulsed > since) {
                if (!e->manual)
                    e->signalled = 0;
                result = i;
                break;
            }
        }
        if (i < n || timedout || ms == 0)
            break;
        if (ms == INFINITE)
            pthread_cond_wait(&changed, &lock);
        else
            timedout = pthread_cond_timedwait(&changed, &lock, &deadline) == ETIMEDOUT;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t WaitForSingleObject(HANDLE h, uint32_t ms)
{
    return WaitForMultipleObjects(1, &h, 0, ms);
}

BOOL CloseHandle(HANDLE h)
{
    struct object *o;
    pthread_mutex_lock(&lock);
    if ((o = object_of(h, FREE)) && --o->refs <= 0) {
        free(o->name);
        o->kind = FREE;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return o != NULL;
}

BOOL KernelIoControl(uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize, uint32_t *returned)
{
    int i, n;
    char *end;
    WCHAR *text;
    pthread_mutex_lock(&lock);
    load_device();
    *returned = 0;
    for (i = 0; i < n_ioctls && ioctls[i].code != code; i++)
        ;
    if (i < n_ioctls) {
        int32_t number = strtol(ioctls[i].value, &end, 10);
        if (outSize == 4 && *ioctls[i].value && !*end) {
            memcpy(out, &number, 4);
            *returned = 4;
        } else {
            text = to_utf16(ioctls[i].value, &n);
            *returned = 2u * n < outSize ? 2u * n : outSize;
            memcpy(out, text, *returned);
            free(text);
        }
    }
    pthread_mutex_unlock(&lock);
    return i < n_ioctls;
}

HANDLE CreateFileW(const WCHAR *name, uint32_t access, uint32_t share, void *attrs,
                   uint32_t disposition, uint32_t flags, HANDLE template)
{
    char *utf8 = to_utf8(name);
    HANDLE h = 0;
    int i;
    pthread_mutex_lock(&lock);
    load_device();
    for (i = 0; i < n_ports && utf8 && strcmp(ports[i], utf8); i++)
        ;
    if (i < n_ports)
        h = new_object(PORT);
    pthread_mutex_unlock(&lock);
    free(utf8);
    return h ? h : (HANDLE)-1;
}

BOOL DeviceIoControl(HANDLE h, uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize,
                     uint32_t *returned, void *overlapped)
{
    BOOL ok;
    pthread_mutex_lock(&lock);
    ok = object_of(h, PORT) && (code == 17 || code == 18);
    pthread_mutex_unlock(&lock);
    return ok;
}

intptr_t FindWindow(const WCHAR *class, const WCHAR *title)
{
    char *c = to_utf8(class), *t = to_utf8(title);
    intptr_t h = 0;
    int i;
    pthread_mutex_lock(&lock);
    load_device();
    for (i = 0; i < n_windows && !h; i++)
        if (!windows[i].parent && (!c || !strcmp(c, windows[i].class)) && (!t || !strcmp(t, windows[i].title)))
            h = windows[i].id;
    pthread_mutex_unlock(&lock);
    free(c);
    free(t);
    return h;
}

intptr_t GetWindow(intptr_t h, int cmd)
{
    intptr_t found = 0;
    struct window *w;
    int i = 0;
    pthread_mutex_lock(&lock);
    load_device();
    if (cmd == 2 && (w = window_of(h)))
        for (i = w - windows + 1; i < n_windows && windows[i].parent != w->parent; i++)
            ;
    else if (cmd == 5)
        for (i = 0; i < n_windows && windows[i].parent != h; i++)
            ;
    else
        i = n_windows;
    if (i < n_windows)
        found = windows[i].id;
    pthread_mutex_unlock(&lock);
    return found;
}

static int window_text(intptr_t h, WCHAR *buf, int len, int class)
{
    struct window *w;
    int n;
    pthread_mutex_lock(&lock);
    load_device();
    w = window_of(h);
    n = copy_text(buf, len, !w ? "" : class ? w->class : w->title);
    pthread_mutex_unlock(&lock);
    return n;
}

int GetWindowText(intptr_t h, WCHAR *buf, int len)
{
    return window_text(h, buf, len, 0);
}

int GetClassName(intptr_t h, WCHAR *buf, int len)
{
    return window_text(h, buf, len, 1);
}

BOOL ShowWindow(intptr_t h, int cmd)
{
    struct window *w;
    BOOL was = 0;
    pthread_mutex_lock(&lock);
    load_device();
    if ((w = window_of(h))) {
        was = w->visible;
        w->visible = cmd != 0;
    }
    pthread_mutex_unlock(&lock);
    return was;
}

int SetWindowPos(intptr_t h, int insertAfter, int x, int y, int cx, int cy, uint32_t flags)
{
    struct window *w;
    pthread_mutex_lock(&lock);
    load_device();
    if ((w = window_of(h))) {
        w->cx = cx;
        w->cy = cy;
        if (insertAfter == -1 || insertAfter == -2)
            w->topmost = insertAfter == -1;
        if (flags & 0x40)
            w->visible = 1;
    }
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

BOOL SetForegroundWindow(intptr_t h)
{
    BOOL ok;
    pthread_mutex_lock(&lock);
    load_device();
    if ((ok = window_of(h) != NULL))
        foreground = h;
    pthread_mutex_unlock(&lock);
    return ok;
}

intptr_t GetForegroundWindow(void)
{
    intptr_t h;
    pthread_mutex_lock(&lock);
    h = foreground;
    pthread_mutex_unlock(&lock);
    return h;
}

BOOL SystemParametersInfoW(int action, int param, void *pv, int winIni)
{
    BOOL ok = 1;
    pthread_mutex_lock(&lock);
    load_device();
    if ((action == 258 && oeminfo) || (action == 257 && platform))
        copy_text(pv, param, action == 258 ? oeminfo : platform);
    else if (action == 48 && has_workarea)
        memcpy(pv, workarea, sizeof workarea);
    else if (action == 47) {
        memcpy(workarea, pv, sizeof workarea);
        has_workarea = 1;
    }
    else
        ok = 0;
    pthread_mutex_unlock(&lock);
    return ok;
}

struct process_info { HANDLE process, thread; int32_t pid, tid; };

int CreateProcess(const WCHAR *image, const WCHAR *cmdLine, void *pa, void *ta, int inherit, int flags,
                  void *env, void *dir, void *si, struct process_info *pi)
{
    extern char **environ;
    char *file = to_utf8(image), *args = to_utf8(cmdLine), *argv[64] = { file }, *arg, *next;
    int argc = 1, ok;
    pid_t pid;
    for (arg = args ? strtok_r(args, " ", &next) : NULL; arg && argc < 63; arg = strtok_r(NULL, " ", &next))
        argv[argc++] = arg;
    ok = file && posix_spawnp(&pid, file, NULL, NULL, argv, environ) == 0;
    if (ok)
        pi->pid = pid;
    free(file);
    free(args);
    return ok;
}
