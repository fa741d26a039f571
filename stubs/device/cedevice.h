/* Stand-in for the Windows CE device (coredll, qa, aygshell, CaptureAPI, ceperf, TTracker, pparsedb):
   what the three sources share. Settings come from CEDEVICE_* environment variables. */
#ifndef CEDEVICE_H
#define CEDEVICE_H
#include <stdint.h>
#include <stddef.h>

typedef uint16_t wchar16;
enum { K_MUTEX = 1, K_EVENT, K_MAP, K_KEY, K_ENUM, K_PERF, K_TRACK };

typedef struct {
	int kind, fd;
	void *p;          /* shared state or mapping */
	size_t size;
	char *s, *s2;     /* names and paths */
	long n, pos;
} obj;

int h_new(int kind, obj **o);            /* returns the handle, 0 when full */
obj *h_get(unsigned h, int kind);
void h_free(unsigned h);
unsigned h_find(int kind, const char *s); /* handle whose s equals s, 0 if none */

const char *setting(const char *name, const char *def);
const char *ce_dir(void);                /* CEDEVICE_DIR, created on first use */
void devpath(const char *in, char *out, size_t n); /* device path: backslashes become slashes */
char *u8(const wchar16 *w, int n);       /* malloc'd UTF-8 of UTF-16 (n units, -1: up to NUL) */
int w16(const char *s, wchar16 *out, int n); /* UTF-16 into out (n units with NUL); -1 if too small */
void record(const char *fmt, ...);       /* one line on stderr */
int64_t now_ms(void);                    /* monotonic */
int64_t device_ticks(void);              /* device clock: local FILETIME ticks plus the offset */
int reg_set(uint32_t root, const char *sub, const char *name, uint32_t type, const void *d, uint32_t len);
#endif
