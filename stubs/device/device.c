/* Stand-in for the Windows CE device: its identity (qa.dll, aygshell.dll #96), processes, files,
   memory, clock, power, input modes and network shares (coredll.dll, qa.dll), on this machine.
   Identity comes from CEDEVICE_* settings; reset and power requests are only recorded on stderr. */
#define _GNU_SOURCE
#include "cedevice.h"
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

/* ---- identity ---- */
static int text(const char *env, const char *def, char *buf, int n)
{
	const char *v = setting(env, def);
	if (!*v || (int)strlen(v) >= n) return 0; /* an empty setting: the device cannot tell */
	strcpy(buf, v);
	return 1;
}

int GetSku(char *b, int n) { return text("CEDEVICE_SKU", "GSM", b, n); }
int GetProduct(char *b, int n) { return text("CEDEVICE_PRODUCT", "PocketPC", b, n) ? (int)strlen(b) : 0; }
int GetPlatform(char *b, int n) { return text("CEDEVICE_PLATFORM", setting("CEDEVICE_PRODUCT", "PocketPC"), b, n); }
int GetOemVersion(char *b, int n) { return text("CEDEVICE_OEM_VERSION", "1.0", b, n); }
int GetSoftwareVersion(char *b, int n) { return text("CEDEVICE_SOFTWARE_VERSION", "1.0", b, n); }
int GetFirmWareVersion(char *b, int n) { return text("CEDEVICE_FIRMWARE_VERSION", "1.0", b, n); }
int GetHardwareVersion(char *b, int n) { return text("CEDEVICE_HARDWARE_VERSION", "1.0", b, n); }
int GetRadioVersion(char *b, int n) { return text("CEDEVICE_RADIO_VERSION", "1.0", b, n); }
int GetDevDetailWrapperErrorString(char *b, int n) { return snprintf(b, n, "Not available on this device") < n; }
int GetCurrentLCID(void) { return atoi(setting("CEDEVICE_LCID", "1033")); }
int GetBuildNumber(void) { return atoi(setting("CEDEVICE_BUILD", "1")); }
int GetCPU(void) { return atoi(setting("CEDEVICE_CPU", "486")); }

int GetDeviceName(char *b, int n)
{
	char host[256] = "";
	gethostname(host, sizeof host - 1);
	return text("CEDEVICE_NAME", host, b, n);
}

/* 16 bytes that System.Guid shows as the CEDEVICE_ID text (default: /etc/machine-id) */
int GetDeviceId(unsigned char *g)
{
	char id[64] = "";
	const char *s = getenv("CEDEVICE_ID"), *hex = "0123456789abcdef", *x;
	int i, j = 0;
	FILE *f;
	if (s) snprintf(id, sizeof id, "%s", s);
	else if ((f = fopen("/etc/machine-id", "r"))) { if (!fgets(id, sizeof id, f)) *id = 0; fclose(f); }
	for (i = 0; id[i] && j < 32; i++)
		if ((x = strchr(hex, tolower(id[i])))) { g[j / 2] = j & 1 ? g[j / 2] << 4 | (x - hex) : x - hex; j++; }
	if (j < 32) return 0;
	for (i = 0; i < 2; i++) { unsigned char t = g[i]; g[i] = g[3 - i]; g[3 - i] = t; }
	for (i = 4; i < 8; i += 2) { unsigned char t = g[i]; g[i] = g[i + 1]; g[i + 1] = t; }
	return 1;
}

/* aygshell.dll #96: CEDEVICE_FEATURE_<index as 8 hex digits>; unset means unknown */
int SHGetDeviceFeatureLevel(uint32_t index, uint32_t *level)
{
	char name[40];
	const char *v;
	snprintf(name, sizeof name, "CEDEVICE_FEATURE_%08X", index);
	if (!(v = getenv(name))) return 0;
	*level = strtoul(v, NULL, 0);
	return 1;
}

/* ---- processes ---- */
/* starts image with its arguments through sh ("exec image args"; .exe files under mono) */
static pid_t spawn(const char *image, const char *args, int detach)
{
	char path[PATH_MAX], cmd[8192];
	const char *e;
	pid_t pid;
	int found = 0;
	devpath(image, path, sizeof path);
	if (!*path) found = 0;
	else if (strchr(path, '/')) found = !access(path, F_OK);
	else for (e = setting("PATH", "/usr/bin:/bin"); *e && !found; e += *e == ':') {
		char full[PATH_MAX];
		int l = strcspn(e, ":");
		found = snprintf(full, sizeof full, "%.*s/%s", l, e, path) < (int)sizeof full && !access(full, X_OK);
		e += l;
	}
	if (!found) { errno = 2; return -1; }
	e = strlen(path) > 4 && !strcasecmp(path + strlen(path) - 4, ".exe") ? "mono " : "";
	snprintf(cmd, sizeof cmd, "exec %s\"$0\" %s", e, args ? args : "");
	if ((pid = fork()) == 0) {
		if (detach && fork()) _exit(0);
		execl("/bin/sh", "sh", "-c", cmd, path, (char *)NULL);
		_exit(127);
	}
	if (pid > 0 && detach) waitpid(pid, NULL, 0);
	return pid;
}

/* 1 when the process ended (its status in *st), 0 when ms elapsed first (ms -1: no limit) */
static int finish(pid_t pid, int ms, int *st)
{
	int64_t end = now_ms() + ms;
	for (;;) {
		pid_t r = waitpid(pid, st, ms == -1 ? 0 : WNOHANG);
		if (r == pid) return 1;
		if (r < 0 && errno != EINTR) return 1;
		if (ms != -1 && now_ms() >= end) return 0;
		if (ms != -1) usleep(10000);
	}
}

int CreateProcessExitCode(const char *image, const char *args, int wait, int ms, int *exitCode);

int CreateProcessEx(const char *image, const char *args, int wait, int ms)
{
	int code;
	return CreateProcessExitCode(image, args, wait, ms, &code);
}

int CreateProcessExitCode(const char *image, const char *args, int wait, int ms, int *exitCode)
{
	int st = 0;
	pid_t pid = spawn(image, args, !wait);
	if (pid < 0) return 0;
	*exitCode = 259; /* STILL_ACTIVE */
	if (wait && !finish(pid, ms, &st)) { errno = 258; return 0; }
	if (wait) *exitCode = WIFEXITED(st) ? WEXITSTATUS(st) : 128 + WTERMSIG(st);
	errno = 0;
	return 1;
}

static long cputime(pid_t pid)
{
	char path[64], buf[1024], *p;
	unsigned long u = 0, s = 0;
	FILE *f;
	snprintf(path, sizeof path, "/proc/%d/stat", pid);
	if (!(f = fopen(path, "r"))) return -1;
	buf[fread(buf, 1, sizeof buf - 1, f)] = 0;
	fclose(f);
	if ((p = strrchr(buf, ')'))) sscanf(p + 2, "%*c %*d %*d %*d %*d %*d %*u %*u %*u %*u %*u %lu %lu", &u, &s);
	return u + s;
}

/* CPDResult: OK 0 (ended), FAIL 1 (not started or killed by a signal), TIMEOUT 2, HUNG 3 (no CPU
   time used for idle ms); a timed-out or hung process is killed */
int CreateProcessDebugger(const char *image, const char *args, int timeout, int idle)
{
	int st, r;
	int64_t start = now_ms(), busy = start;
	long cpu = -1, c;
	pid_t pid = spawn(image, args, 0);
	if (pid < 0) return 1;
	for (;;) {
		if (finish(pid, 50, &st)) return WIFSIGNALED(st) ? 1 : 0;
		if ((c = cputime(pid)) != cpu) { cpu = c; busy = now_ms(); }
		r = timeout != -1 && now_ms() - start >= timeout ? 2 : idle != -1 && now_ms() - busy >= idle ? 3 : 0;
		if (r) { kill(pid, SIGKILL); waitpid(pid, &st, 0); return r; }
	}
}

/* hModule 0: the running program (the .exe that mono runs) */
int GetModuleFileName(int module, char *buf, int n)
{
	char cl[8192] = "", path[PATH_MAX], *p;
	FILE *f = fopen("/proc/self/cmdline", "r");
	size_t len = f ? fread(cl, 1, sizeof cl - 1, f) : 0;
	if (f) fclose(f);
	for (p = cl; p < cl + len; p += strlen(p) + 1)
		if (strlen(p) > 4 && !strcasecmp(p + strlen(p) - 4, ".exe")) break;
	if (module || p >= cl + len || !realpath(p, path) || (int)strlen(path) >= n) return 0;
	strcpy(buf, path);
	return strlen(path);
}

/* ---- files and memory ---- */
/* a file's display name: its name without the extension */
uint32_t GetFileDisplayName(const wchar16 *wpath, wchar16 *out, int n)
{
	char *s = u8(wpath, -1), path[PATH_MAX], *b, *dot;
	struct stat st;
	int ok;
	devpath(s, path, sizeof path);
	free(s);
	ok = !stat(path, &st);
	b = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
	if ((dot = strrchr(b, '.')) && dot != b) *dot = 0;
	return ok && w16(b, out, n) >= 0;
}

/* a CE shortcut file: "<length>#<target>" */
int SHCreateShortcut(const char *shortcut, const char *target)
{
	char path[PATH_MAX];
	FILE *f;
	devpath(shortcut, path, sizeof path);
	if (!target || !(f = fopen(path, "w"))) return 0;
	fprintf(f, "%d#%s", (int)strlen(target), target);
	return !fclose(f);
}

int GetDiskFreeSpaceEx(const char *dir, uint64_t *avail, uint64_t *total, uint64_t *free)
{
	char path[PATH_MAX];
	struct statvfs v;
	devpath(dir && *dir ? dir : "/", path, sizeof path);
	if (statvfs(path, &v)) return 0;
	*avail = (uint64_t)v.f_bavail * v.f_frsize;
	*total = (uint64_t)v.f_blocks * v.f_frsize;
	*free = (uint64_t)v.f_bfree * v.f_frsize;
	return 1;
}

typedef struct { uint32_t len, load, totalPhys, availPhys, totalPage, availPage, totalVirtual, availVirtual; } memstatus;

static uint32_t clamp(uint64_t kb) { return kb * 1024 > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)(kb * 1024); }

/* from /proc/meminfo: physical = MemTotal/MemAvailable, page file = swap, virtual = both (each at most 4 GB) */
void GlobalMemoryStatus(memstatus *m)
{
	char line[256];
	unsigned long long mt = 0, ma = 0, st = 0, sf = 0, v;
	FILE *f = fopen("/proc/meminfo", "r");
	while (f && fgets(line, sizeof line, f)) {
		if (sscanf(line, "MemTotal: %llu", &v) == 1) mt = v;
		if (sscanf(line, "MemAvailable: %llu", &v) == 1) ma = v;
		if (sscanf(line, "SwapTotal: %llu", &v) == 1) st = v;
		if (sscanf(line, "SwapFree: %llu", &v) == 1) sf = v;
	}
	if (f) fclose(f);
	m->len = sizeof *m;
	m->load = mt ? (uint32_t)(100 - ma * 100 / mt) : 0;
	m->totalPhys = clamp(mt); m->availPhys = clamp(ma);
	m->totalPage = clamp(st); m->availPage = clamp(sf);
	m->totalVirtual = clamp(mt + st); m->availVirtual = clamp(ma + sf);
}

/* ---- clock: FILETIME ticks (100 ns since 1601), the device's offset kept in $CEDEVICE_DIR/clock ---- */
typedef struct { uint16_t year, month, dow, day, hour, min, sec, ms; } systime;
#define D1601 11644473600LL         /* seconds from 1601-01-01 to 1970-01-01 */

int SystemTimeToFileTime(const systime *t, uint64_t *ft)
{
	struct tm tm = { t->sec, t->min, t->hour, t->day, t->month - 1, t->year - 1900 };
	time_t s = timegm(&tm); /* normalizes tm: a field out of range shows as a change */
	if (t->year < 1601 || t->year > 30827 || t->ms > 999 || tm.tm_sec != t->sec || tm.tm_min != t->min ||
	    tm.tm_hour != t->hour || tm.tm_mday != t->day || tm.tm_mon != t->month - 1 || tm.tm_year != t->year - 1900) {
		errno = 87;
		return 0;
	}
	*ft = (s + D1601) * 10000000LL + t->ms * 10000LL;
	return 1;
}

int FileTimeToSystemTime(const uint64_t *ft, systime *t)
{
	time_t s = *ft / 10000000 - D1601;
	struct tm tm;
	if (*ft >> 63 || !gmtime_r(&s, &tm)) { errno = 87; return 0; }
	t->year = tm.tm_year + 1900; t->month = tm.tm_mon + 1; t->dow = tm.tm_wday; t->day = tm.tm_mday;
	t->hour = tm.tm_hour; t->min = tm.tm_min; t->sec = tm.tm_sec; t->ms = *ft / 10000 % 1000;
	return 1;
}

static int64_t local_ticks(void)
{
	struct timespec ts;
	struct tm tm;
	clock_gettime(CLOCK_REALTIME, &ts);
	localtime_r(&ts.tv_sec, &tm);
	return ((int64_t)ts.tv_sec + tm.tm_gmtoff + D1601) * 10000000LL + ts.tv_nsec / 100;
}

static char *clockfile(void)
{
	static char p[600];
	snprintf(p, sizeof p, "%s/clock", ce_dir());
	return p;
}

int64_t device_ticks(void)
{
	long long off = 0;
	FILE *f = fopen(clockfile(), "r");
	if (f) { if (fscanf(f, "%lld", &off) != 1) off = 0; fclose(f); }
	return local_ticks() + off;
}

void GetLocalTime(systime *t)
{
	uint64_t ft = device_ticks();
	FileTimeToSystemTime(&ft, t);
}

int SetLocalTime(const systime *t)
{
	uint64_t ft;
	char tmp[640];
	FILE *f;
	if (!SystemTimeToFileTime(t, &ft)) return 0;
	snprintf(tmp, sizeof tmp, "%s.%d", clockfile(), getpid());
	if (!(f = fopen(tmp, "w"))) return 0;
	fprintf(f, "%lld\n", (long long)((int64_t)ft - local_ticks()));
	fclose(f);
	return !rename(tmp, clockfile());
}

int QueryPerformanceFrequency(uint64_t *f) { *f = 1000000000; return 1; }

int QueryPerformanceCounter(uint64_t *c)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	*c = (uint64_t)t.tv_sec * 1000000000 + t.tv_nsec;
	return 1;
}

uint32_t GetTickCount(void) { return (uint32_t)now_ms(); }

/* ---- power: recorded, not acted on ---- */
int KernelIoControl(int ioctl, void *in, int inSize, void *out, int outSize, int *returned)
{
	record(ioctl == 0x101003C ? "KernelIoControl(IOCTL_HAL_REBOOT): the device would reboot now" : "KernelIoControl(0x%X): not supported", ioctl);
	if (returned) *returned = 0;
	return ioctl == 0x101003C;
}

void SetCleanRebootFlag(void) { record("SetCleanRebootFlag: the next reboot would clean the device (hard reset)"); }

uint32_t SetSystemPowerState(const char *state, uint32_t flags, uint32_t options)
{
	record("SetSystemPowerState(%s, 0x%X, 0x%X): the device would change its power state%s", state ? state : "NULL",
	       flags, options, flags == 0x00800000 ? " (POWER_STATE_RESET: soft reset)" : "");
	return 0;
}

/* ---- input modes, kept per window (EM_GETINPUTMODE 0xDD, EM_SETINPUTMODE 0xDE) ---- */
static struct { void *hwnd; int mode, used; } modes[256];

int SendMessageW(void *hwnd, uint32_t msg, int wParam, int lParam)
{
	int i;
	if (msg != 0xDD && msg != 0xDE) return 0;
	for (i = 0; i < 255 && modes[i].used && modes[i].hwnd != hwnd; i++);
	if (msg == 0xDD) return modes[i].used && lParam ? modes[i].mode : 0; /* default mode: IM_SPELL */
	modes[i].hwnd = hwnd;
	modes[i].mode = lParam;
	modes[i].used = 1;
	return 1;
}

void *GetForegroundKeyboardTarget(void) { return NULL; } /* no window has the keyboard */

int ImmGetConversionStatus(uint32_t himc, uint32_t *conversion, uint32_t *sentence)
{
	*conversion = 0; /* IME_CMODE_ALPHANUMERIC */
	*sentence = 0;
	return 1;
}

/* ---- network: \\server\share is the folder $CEDEVICE_SHARES/server/share, linked as $CEDEVICE_NETWORK/<local name> ---- */
typedef struct { uint32_t scope, type, display, usage; wchar16 *local, *remote, *comment, *provider; } netresource;

int WNetAddConnection3W(void *owner, netresource *nr, const wchar16 *password, const wchar16 *user, uint32_t flags)
{
	char *local = u8(nr->local, -1), *remote = u8(nr->remote, -1), dir[PATH_MAX], link[PATH_MAX], def[600];
	struct stat st;
	int err = 0;
	snprintf(def, sizeof def, "%s/shares", ce_dir());
	snprintf(dir, sizeof dir, "%s/", setting("CEDEVICE_SHARES", def));
	devpath(remote && !strncmp(remote, "\\\\", 2) ? remote + 2 : "", dir + strlen(dir), sizeof dir - strlen(dir));
	snprintf(link, sizeof link, "%s", setting("CEDEVICE_NETWORK", "/Network"));
	mkdir(link, 0777);
	snprintf(link + strlen(link), sizeof link - strlen(link), "/%s", local ? local : "");
	if (!remote || strncmp(remote, "\\\\", 2) || stat(dir, &st) || !S_ISDIR(st.st_mode)) err = 67; /* ERROR_BAD_NET_NAME */
	else if (!local || !*local || strchr(local, '\\')) err = 87;
	else if (symlink(dir, link)) err = errno == EEXIST ? 85 : 5;  /* ERROR_ALREADY_ASSIGNED, ERROR_ACCESS_DENIED */
	free(local); free(remote);
	errno = err;
	return err;
}
