/*
 * Stand-in for the Windows API (user32.dll and kernel32.dll) under Mono on Linux.
 * Windows is the host the DravoTix library was written for; this small library gives its
 * DllImports a plain working replacement. DravoTix.dll.config maps both DLL names here
 * (os="!windows"), so Windows itself is untouched. Only the entry points DravoTix calls on a
 * desktop are here. Strings: CharSet.Auto arrives as UTF-8, CharSet.Unicode as UTF-16.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <malloc.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/resource.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define ERROR_ALREADY_EXISTS 183
#define IDOK 1
#define LMEM_MOVEABLE 0x2
#define LMEM_ZEROINIT 0x40
#define IDLE_PRIORITY_CLASS 0x40
#define BELOW_NORMAL_PRIORITY_CLASS 0x4000

typedef uint16_t wchar16;

/* UTF-16 to a new UTF-8 string; NULL stays NULL. */
static char *utf8(const wchar16 *s)
{
	size_t n = 0, i, o = 0;
	char *r;
	if (!s) return NULL;
	while (s[n]) n++;
	r = malloc(n * 3 + 1);
	for (i = 0; i < n; i++) {
		unsigned c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) {
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		}
		if (c < 0x80) r[o++] = c;
		else if (c < 0x800) { r[o++] = 0xC0 | c >> 6; r[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { r[o++] = 0xE0 | c >> 12; r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
		else { r[o++] = 0xF0 | c >> 18; r[o++] = 0x80 | (c >> 12 & 0x3F); r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
	}
	r[o] = 0;
	return r;
}

/* ---- user32.dll ---- */

/* The box is the terminal: caption and text go to standard output, and the answer is OK. */
int MessageBoxW(void *hwnd, const char *text, const char *caption, unsigned type)
{
	printf("[%s]\n%s\n", caption ? caption : "", text ? text : "");
	fflush(stdout);
	return IDOK;
}

int MessageBeep(unsigned type)
{
	fputc('\a', stderr);
	fflush(stderr);
	return 1;
}

static int matches(Display *d, Window w, const char *cls, const char *title)
{
	int ok = 1;
	if (title) {
		char *name = NULL;
		Atom net = XInternAtom(d, "_NET_WM_NAME", False), type;
		int fmt;
		unsigned long cnt, after;
		unsigned char *prop = NULL;
		if (XGetWindowProperty(d, w, net, 0, 4096, False, AnyPropertyType, &type, &fmt, &cnt, &after, &prop) == Success && prop) {
			ok = strcmp((char *)prop, title) == 0;
			XFree(prop);
		} else if (XFetchName(d, w, &name) && name) {
			ok = strcmp(name, title) == 0;
			XFree(name);
		} else ok = 0;
	}
	if (ok && cls) {
		XClassHint hint;
		if (XGetClassHint(d, w, &hint)) {
			ok = strcmp(hint.res_class, cls) == 0 || strcmp(hint.res_name, cls) == 0;
			XFree(hint.res_name);
			XFree(hint.res_class);
		} else ok = 0;
	}
	return ok;
}

static Window search(Display *d, Window w, const char *cls, const char *title)
{
	Window root, parent, *kids = NULL, found = 0;
	unsigned n, i;
	if (w != DefaultRootWindow(d) && matches(d, w, cls, title)) return w;
	if (!XQueryTree(d, w, &root, &parent, &kids, &n)) return 0;
	for (i = 0; i < n && !found; i++) found = search(d, kids[i], cls, title);
	if (kids) XFree(kids);
	return found;
}

/* Looks the window up among those of the X display; 0 when there is none. */
void *FindWindowW(const wchar16 *clname, const wchar16 *name)
{
	char *cls = utf8(clname), *title = utf8(name);
	Display *d = XOpenDisplay(NULL);
	Window w = 0;
	if (d) {
		w = search(d, DefaultRootWindow(d), cls, title);
		XCloseDisplay(d);
	}
	free(cls);
	free(title);
	return (void *)(uintptr_t)w;
}

/* ---- kernel32.dll ---- */

/* A named mutex is a locked file; the lock lives as long as the process. */
void *CreateMutexW(void *attributes, int owner, const wchar16 *name)
{
	char *n = utf8(name), path[4096];
	const char *dir = getenv("TMPDIR");
	char *p;
	int fd;
	if (!n) { errno = 0; return (void *)(intptr_t)-1; }
	for (p = n; *p; p++) if (*p == '/') *p = '_';
	snprintf(path, sizeof path, "%s/win32-mutex-%s", dir ? dir : "/tmp", n);
	free(n);
	fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
	if (fd < 0) return NULL;
	errno = flock(fd, LOCK_EX | LOCK_NB) == 0 ? 0 : ERROR_ALREADY_EXISTS;
	return (void *)(intptr_t)(fd + 1);
}

typedef struct { void *hProcess, *hThread; int dwProcessId, dwThreadId; } PROCESS_INFORMATION;

/* Splits a command line into arguments; double quotes group words. */
static char **split(char *s, const char *app)
{
	char **argv = calloc(strlen(s) / 2 + 2, sizeof(char *));
	int argc = 0;
	while (*s) {
		char *o;
		while (*s == ' ' || *s == '\t') s++;
		if (!*s) break;
		argv[argc++] = o = s;
		while (*s && *s != ' ' && *s != '\t') {
			if (*s == '"') { s++; while (*s && *s != '"') *o++ = *s++; if (*s) s++; }
			else *o++ = *s++;
		}
		if (*s) s++;
		*o = 0;
	}
	if (argc == 0) argv[argc++] = (char *)app;
	argv[argc] = NULL;
	return argv;
}

/* Starts the program in the given folder and fills in its process id. */
int CreateProcess(const wchar16 *app, const wchar16 *cmdline, void *pattr, void *tattr, int inherit,
	unsigned flags, void *env, const wchar16 *curdir, void *startup, PROCESS_INFORMATION *info)
{
	char *a = utf8(app), *c = utf8(cmdline), *dir = utf8(curdir), **argv;
	int fds[2], err = 0;
	pid_t pid;
	if (!c) c = strdup("");
	argv = split(c, a);
	if (pipe2(fds, O_CLOEXEC) != 0) return 0;
	pid = fork();
	if (pid == 0) {
		if (flags == IDLE_PRIORITY_CLASS) setpriority(PRIO_PROCESS, 0, 19);
		if (flags == BELOW_NORMAL_PRIORITY_CLASS) setpriority(PRIO_PROCESS, 0, 10);
		if ((dir && *dir && chdir(dir) != 0) || execv(a, argv) != 0) {
			err = errno;
			if (write(fds[1], &err, sizeof err) < 0) _exit(127);
		}
		_exit(127);
	}
	close(fds[1]);
	if (pid < 0 || read(fds[0], &err, sizeof err) > 0) pid = -1;
	close(fds[0]);
	free(a); free(c); free(dir); free(argv);
	if (pid < 0) { errno = err ? err : errno; return 0; }
	memset(info, 0, sizeof *info);
	info->hProcess = (void *)(intptr_t)pid;
	info->dwProcessId = pid;
	errno = 0;
	return 1;
}

static wchar16 title[1024];
static int title_len;

/* Copies the title as UTF-16 into the buffer and returns its length in characters. */
int GetConsoleTitleW(wchar16 *buffer, int size)
{
	int n = title_len < size ? title_len : size;
	memcpy(buffer, title, n * sizeof(wchar16));
	if (n < size) buffer[n] = 0;
	return n;
}

/* Keeps the title and sets the terminal's title when standard output is one. */
int SetConsoleTitleW(const wchar16 *text)
{
	char *t;
	title_len = 0;
	while (text[title_len] && title_len < 1023) { title[title_len] = text[title_len]; title_len++; }
	title[title_len] = 0;
	if (isatty(1)) {
		t = utf8(title);
		printf("\033]0;%s\007", t);
		fflush(stdout);
		free(t);
	}
	return 1;
}

void *LocalAlloc(unsigned flags, unsigned bytes)
{
	return flags & LMEM_ZEROINIT ? calloc(1, bytes ? bytes : 1) : malloc(bytes ? bytes : 1);
}

void *LocalReAlloc(void *mem, int bytes, unsigned flags)
{
	size_t old = malloc_usable_size(mem);
	char *p;
	/* Without LMEM_MOVEABLE a block may only change in place, so it cannot grow past its room. */
	if (!(flags & LMEM_MOVEABLE) && (size_t)bytes > old) return NULL;
	p = realloc(mem, bytes > 0 ? bytes : 1);
	if (p && (flags & LMEM_ZEROINIT) && (size_t)bytes > old) memset(p + old, 0, bytes - old);
	return p;
}

void *LocalFree(void *mem)
{
	free(mem);
	return NULL;
}
