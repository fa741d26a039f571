/* Stand-in for the Windows CE device: CaptureAPI.dll (the X display, e.g. Xvfb, as a 24-bit BMP),
   ceperf (sessions flushed to their storage file), TTracker (process and thread lists appended
   to its log file) and pparsedb.dll (a perf log to CSV). */
#define _GNU_SOURCE
#include "cedevice.h"
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <glob.h>
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int32_t left, top, right, bottom; } rect;

static void put(unsigned char *p, uint32_t v, int n) { while (n--) { *p++ = v; v >>= 8; } }

static int comp(unsigned long px, unsigned long mask) /* a TrueColor channel scaled to 0..255 */
{
	unsigned long max;
	if (!mask) return 0;
	while (!(mask & 1)) { mask >>= 1; px >>= 1; }
	max = mask;
	return (px & mask) * 255 / max;
}

static int capture(const char *file, const rect *r, char *why, size_t n)
{
	static Display *d; /* kept open while DISPLAY stays: Xvfb resets when its last client leaves */
	XImage *im;
	Visual *vis;
	unsigned char head[54] = "BM", *row;
	int x, y, w, h, sw, sh, stride, ok;
	FILE *f;
	static char opened[256];
	const char *name = setting("DISPLAY", "");
	if (d && strcmp(opened, name)) { XCloseDisplay(d); d = NULL; }
	if (!d && (d = XOpenDisplay(NULL))) snprintf(opened, sizeof opened, "%s", name);
	if (!d) { snprintf(why, n, "cannot open the X display \"%s\"", setting("DISPLAY", "(DISPLAY is not set)")); return 1; }
	sw = DisplayWidth(d, DefaultScreen(d));
	sh = DisplayHeight(d, DefaultScreen(d));
	x = 0; y = 0; w = sw; h = sh;
	if (r && r->right > r->left && r->bottom > r->top) {
		x = r->left < 0 ? 0 : r->left;
		y = r->top < 0 ? 0 : r->top;
		w = (r->right > sw ? sw : r->right) - x;
		h = (r->bottom > sh ? sh : r->bottom) - y;
	}
	if (w <= 0 || h <= 0) { snprintf(why, n, "the rectangle lies outside the %dx%d screen", sw, sh); return 2; }
	im = XGetImage(d, DefaultRootWindow(d), x, y, w, h, AllPlanes, ZPixmap);
	vis = DefaultVisual(d, DefaultScreen(d));
	if (!im || vis->class != TrueColor) { snprintf(why, n, "no TrueColor image of the display"); return 3; }
	if (!(f = fopen(file, "wb"))) {
		snprintf(why, n, "cannot write %s: %s", file, strerror(errno));
		XDestroyImage(im);
		return 4;
	}
	stride = (w * 3 + 3) & ~3;
	put(head + 2, 54 + stride * h, 4);
	put(head + 10, 54, 4);
	put(head + 14, 40, 4);
	put(head + 18, w, 4);
	put(head + 22, h, 4);
	put(head + 26, 1, 2);
	put(head + 28, 24, 2);
	put(head + 34, stride * h, 4);
	fwrite(head, 1, 54, f);
	row = calloc(stride, 1);
	for (y = h - 1; y >= 0; y--) {
		for (x = 0; x < w; x++) {
			unsigned long px = XGetPixel(im, x, y);
			unsigned char *p = row + x * 3;
			p[0] = comp(px, vis->blue_mask); p[1] = comp(px, vis->green_mask); p[2] = comp(px, vis->red_mask);
		}
		fwrite(row, 1, stride, f);
	}
	free(row);
	ok = !fclose(f);
	XDestroyImage(im);
	if (!ok) { snprintf(why, n, "cannot write %s", file); return 4; }
	return 0;
}

int CaptureScreen(const wchar16 *file, const rect *r, int remote, wchar16 *message, int length)
{
	char *s = u8(file, -1), path[PATH_MAX], why[PATH_MAX + 64] = "";
	int rc;
	devpath(s, path, sizeof path);
	free(s);
	rc = capture(path, r, why, sizeof why);
	if (rc && message && length > 0 && w16(why, message, length) < 0) message[0] = 0;
	return rc;
}

/* ---- ceperf: a session records how long recording was on; a flush writes
   "<device time>\t<session>\tRecording\t<ms>" to its storage file ---- */
typedef struct { uint16_t version, reserved; uint32_t storageFlags; wchar16 *storagePath; uint32_t duration, statistics, local; } perfinfo;
#define E_FAIL 0x80004005u

static void perf_state(obj *o, uint32_t status, const perfinfo *info)
{
	int64_t t = now_ms();
	if (info && info->storagePath) {
		char *s = u8(info->storagePath, -1), p[PATH_MAX];
		devpath(s, p, sizeof p);
		free(s);
		free(o->s2);
		o->s2 = strdup(p);
	}
	if ((status & 1) && !o->pos) o->pos = t;                       /* recording on: since t */
	if ((status & 2) && o->pos) { o->n += t - o->pos; o->pos = 0; } /* off: add the time */
}

uint32_t CePerfOpenSession(uint32_t *handle, const char *name, uint32_t status, const perfinfo *info)
{
	obj *o;
	unsigned h = h_find(K_PERF, name ? name : "");
	if (h) { *handle = h; return 0; }
	if (!(h = h_new(K_PERF, &o))) return E_FAIL;
	o->s = strdup(name ? name : "");
	perf_state(o, status, info);
	*handle = h;
	return 0;
}

uint32_t CePerfControlSession(uint32_t h, const char *name, uint32_t control, uint32_t status, const perfinfo *info)
{
	obj *o = h_get(h, K_PERF);
	if (!o) return E_FAIL;
	perf_state(o, status, info);
	return 0;
}

uint32_t CePerfFlushSession(uint32_t h, const char *name, uint32_t flags, uint32_t reserved)
{
	obj *o = h_get(h, K_PERF);
	FILE *f;
	uint64_t ft = device_ticks();
	struct { uint16_t y, mo, dow, d, h, mi, s, ms; } t;
	extern int FileTimeToSystemTime(const uint64_t *, void *);
	int64_t now = now_ms();
	if (!o) return E_FAIL;
	if (flags & 8) { /* CEPERF_FLUSH_DATA */
		if (!o->s2 || !(f = fopen(o->s2, "a"))) return E_FAIL;
		FileTimeToSystemTime(&ft, &t);
		fprintf(f, "%04d-%02d-%02d %02d:%02d:%02d.%03d\t%s\tRecording\t%lld\n", t.y, t.mo, t.d, t.h, t.mi, t.s, t.ms,
		        o->s, (long long)(o->n + (o->pos ? now - o->pos : 0)));
		fclose(f);
	}
	if (flags & 0x20) { o->n = 0; if (o->pos) o->pos = now; } /* CEPERF_FLUSH_AND_CLEAR */
	return 0;
}

/* ---- pparsedb.dll: each "time\tsession\titem\tvalue" line of the log becomes a CSV row in <log>.csv ---- */
int ParsePerfLog(const wchar16 *scenario, const wchar16 *file, int toCsv, int toDatabase, int display)
{
	char *sc = u8(scenario, -1), *fl = u8(file, -1), in[PATH_MAX], out[PATH_MAX + 8], line[4096], *dot;
	FILE *f, *c = NULL;
	devpath(fl, in, sizeof in);
	free(fl);
	if (!(f = fopen(in, "r"))) { free(sc); return 0; }
	snprintf(out, sizeof out, "%s", in);
	if ((dot = strrchr(out, '.')) && !strchr(dot, '/')) *dot = 0;
	strcat(out, ".csv");
	if (toCsv && !(c = fopen(out, "w"))) { fclose(f); free(sc); return 0; }
	if (c) fputs("Scenario,Time,Session,Item,Value\n", c);
	if (toDatabase) record("ParsePerfLog: no perf database on this device; %s not logged to it", in);
	while (fgets(line, sizeof line, f)) {
		char *v[4];
		int i;
		v[0] = strtok(line, "\t\r\n");
		for (i = 1; i < 4; i++) v[i] = strtok(NULL, "\t\r\n");
		if (!v[3]) continue;
		if (c) fprintf(c, "\"%s\",\"%s\",\"%s\",\"%s\",%s\n", sc ? sc : "", v[0], v[1], v[2], v[3]);
		if (display) printf("%s: %s %s = %s (%s)\n", sc ? sc : "", v[1], v[2], v[3], v[0]);
	}
	fclose(f);
	free(sc);
	return !c || !fclose(c);
}

/* ---- TTracker: a handle is a log file; LogData appends the device's processes and/or threads ---- */
static int tracking = 1;

int ThrdTrackerRegister(uint32_t *handle, const char *file)
{
	obj *o;
	char p[PATH_MAX];
	FILE *f;
	devpath(file, p, sizeof p);
	if (!(f = fopen(p, "a"))) return -1;
	fclose(f);
	if (!(*handle = h_new(K_TRACK, &o))) return -1;
	o->s = strdup(p);
	return 0;
}

void ThrdTrackerUnregister(uint32_t h) { if (h_get(h, K_TRACK)) h_free(h); }

int ThrdTrackerGlobalLoggingEnable(uint32_t enable) { tracking = enable != 0; return 0; }

int ThrdTrackerLogData(uint32_t h, uint32_t flags, const char *tag)
{
	obj *o = h_get(h, K_TRACK);
	glob_t g;
	size_t i;
	int k;
	FILE *f, *c;
	if (!o || !(f = fopen(o->s, "a"))) return -1;
	if (tracking) fprintf(f, "=== %s ===\n", tag ? tag : "");
	for (k = 0; tracking && k < 2; k++) {
		if (!(flags & (2 >> k))) continue; /* TTrackerProcess 2, TTrackerThreads 1 */
		glob(k ? "/proc/[0-9]*/task/[0-9]*/comm" : "/proc/[0-9]*/comm", 0, NULL, &g);
		for (i = 0; i < g.gl_pathc; i++) {
			char name[256] = "";
			if ((c = fopen(g.gl_pathv[i], "r"))) { if (fgets(name, sizeof name, c)) name[strcspn(name, "\n")] = 0; fclose(c); }
			*strrchr(g.gl_pathv[i], '/') = 0;
			fprintf(f, "%s %s %s\n", k ? "Thread" : "Process", g.gl_pathv[i] + 6, name);
		}
		fprintf(f, "%zu %s\n", g.gl_pathc, k ? "threads" : "processes");
		globfree(&g);
	}
	fclose(f);
	return 0;
}
