/* Stand-in for the Windows CE device: the kernel objects and the registry of coredll.dll and qa.dll.
   Named mutexes, events and file mappings are files under $CEDEVICE_DIR, mapped by every process
   that holds a handle; each handle keeps a shared flock on its file, so a creator that can lock
   the file exclusively knows nobody holds the object and starts it afresh.
   The registry is one text file ($CEDEVICE_REGISTRY): "key" or "key<TAB>value<TAB>type<TAB>hex data". */
#define _GNU_SOURCE
#include "cedevice.h"
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

/* ---- handles and helpers ---- */
#define HMAX 1024
#define HBASE 16
static obj *H[HMAX];
static pthread_mutex_t HL = PTHREAD_MUTEX_INITIALIZER;

int h_new(int kind, obj **o)
{
	int i, h = 0;
	pthread_mutex_lock(&HL);
	for (i = 0; i < HMAX && !h; i++)
		if (!H[i]) { H[i] = calloc(1, sizeof(obj)); H[i]->kind = kind; H[i]->fd = -1; *o = H[i]; h = i + HBASE; }
	pthread_mutex_unlock(&HL);
	return h;
}

obj *h_get(unsigned h, int kind)
{
	obj *o = (h >= HBASE && h < HMAX + HBASE) ? H[h - HBASE] : NULL;
	return (o && (!kind || o->kind == kind)) ? o : NULL;
}

void h_free(unsigned h)
{
	obj *o = h_get(h, 0);
	if (!o) return;
	pthread_mutex_lock(&HL);
	H[h - HBASE] = NULL;
	pthread_mutex_unlock(&HL);
	free(o->s); free(o->s2); free(o);
}

unsigned h_find(int kind, const char *s)
{
	int i;
	for (i = 0; i < HMAX; i++)
		if (H[i] && H[i]->kind == kind && H[i]->s && !strcmp(H[i]->s, s)) return i + HBASE;
	return 0;
}

const char *setting(const char *name, const char *def)
{
	const char *v = getenv(name);
	return v ? v : def;
}

const char *ce_dir(void)
{
	static char d[512];
	char *p;
	snprintf(d, sizeof d, "%s", setting("CEDEVICE_DIR", "/tmp/cedevice"));
	for (p = d + 1; *p; p++)
		if (*p == '/') { *p = 0; mkdir(d, 0777); *p = '/'; }
	mkdir(d, 0777);
	return d;
}

void devpath(const char *in, char *out, size_t n)
{
	size_t i;
	for (i = 0; in && in[i] && i + 1 < n; i++) out[i] = in[i] == '\\' ? '/' : in[i];
	out[i] = 0;
}

/* UTF-16 <-> UTF-8 through iconv: the bytes written, or -1 */
static long conv(const char *to, const char *from, const void *in, size_t n, void *out, size_t m)
{
	iconv_t c = iconv_open(to, from);
	char *i = (char *)in, *o = out;
	size_t r = iconv(c, &i, &n, &o, &m);
	iconv_close(c);
	return r == (size_t)-1 ? -1 : o - (char *)out;
}

char *u8(const wchar16 *w, int n)
{
	char *s;
	long l;
	if (!w) return NULL;
	if (n < 0) for (n = 0; w[n]; n++);
	s = malloc(n * 3 + 1);
	l = conv("UTF-8", "UTF-16LE", w, n * 2, s, n * 3);
	s[l < 0 ? 0 : l] = 0;
	return s;
}

int w16(const char *s, wchar16 *out, int n)
{
	long l = n > 0 ? conv("UTF-16LE", "UTF-8", s, strlen(s), out, (n - 1) * 2) : -1;
	if (n > 0) out[l < 0 ? 0 : l / 2] = 0;
	return l < 0 ? -1 : l / 2;
}

void record(const char *fmt, ...)
{
	va_list a;
	va_start(a, fmt);
	fputs("cedevice: ", stderr);
	vfprintf(stderr, fmt, a);
	fputc('\n', stderr);
	va_end(a);
}

int64_t now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (int64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

/* ---- named mutexes, events and file mappings ---- */
typedef struct {
	pthread_mutex_t m;
	pthread_cond_t c;
	int pid, tid, count, manual, signaled;
} ksync;

static void lk(ksync *k)
{
	if (pthread_mutex_lock(&k->m) == EOWNERDEAD) pthread_mutex_consistent(&k->m);
}

/* a new handle to the named object (unnamed: private), set up afresh when nobody held it */
static void *obj_open(int kind, const char *name, size_t size, int initial, int manual)
{
	static const char *prefix[] = { "", "mutex", "event", "map" };
	char path[1024], *q;
	int g = -1, fd, h, fresh = 1;
	struct stat st;
	obj *o;
	ksync *k;
	if (name) {
		snprintf(path, sizeof path, "%s/.guard", ce_dir());
		g = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
		snprintf(path, sizeof path, "%s/%s.", ce_dir(), prefix[kind]);
		for (q = path + strlen(path); *name && q < path + sizeof path - 1; name++) *q++ = *name == '/' ? '|' : *name;
		*q = 0;
		flock(g, LOCK_EX); /* one creator at a time */
		fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
		fresh = fd >= 0 && !flock(fd, LOCK_EX | LOCK_NB);
		if (fresh) ftruncate(fd, 0);
		if (fd >= 0) flock(fd, LOCK_SH);
	} else fd = memfd_create("cedevice", MFD_CLOEXEC);
	if (fresh && fd >= 0) ftruncate(fd, size);
	if (fd < 0 || fstat(fd, &st) || !st.st_size || !(h = h_new(kind, &o))) {
		if (fd >= 0) close(fd);
		if (g >= 0) close(g);
		errno = 6;
		return NULL;
	}
	o->fd = fd;
	o->size = st.st_size;
	k = o->p = mmap(NULL, st.st_size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
	if (fresh && kind != K_MAP) {
		pthread_mutexattr_t ma;
		pthread_condattr_t ca;
		pthread_mutexattr_init(&ma);
		pthread_mutexattr_setpshared(&ma, PTHREAD_PROCESS_SHARED);
		pthread_mutexattr_setrobust(&ma, PTHREAD_MUTEX_ROBUST);
		pthread_mutex_init(&k->m, &ma);
		pthread_condattr_init(&ca);
		pthread_condattr_setpshared(&ca, PTHREAD_PROCESS_SHARED);
		pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
		pthread_cond_init(&k->c, &ca);
		k->manual = manual;
		k->signaled = kind == K_EVENT && initial;
		if (kind == K_MUTEX && initial) { k->pid = getpid(); k->tid = syscall(SYS_gettid); k->count = 1; }
	}
	if (g >= 0) close(g);
	errno = fresh ? 0 : 183; /* ERROR_ALREADY_EXISTS */
	return (void *)(intptr_t)h;
}

void *CreateMutex(void *attr, int initialOwner, const char *name)
{
	return obj_open(K_MUTEX, name, sizeof(ksync), initialOwner, 0);
}

void *CreateEvent(void *attr, int manualReset, int initialState, const char *name)
{
	return obj_open(K_EVENT, name, sizeof(ksync), initialState, manualReset);
}

uint32_t WaitForSingleObject(void *h, uint32_t ms)
{
	obj *o = h_get((uintptr_t)h, 0);
	ksync *k;
	int pid = getpid(), tid = syscall(SYS_gettid);
	int64_t end = now_ms() + ms;
	if (!o || (o->kind != K_MUTEX && o->kind != K_EVENT)) { errno = 6; return 0xFFFFFFFF; }
	k = o->p;
	lk(k);
	for (;;) {
		struct timespec t;
		int64_t w;
		if (o->kind == K_EVENT && k->signaled) { if (!k->manual) k->signaled = 0; break; }
		if (o->kind == K_MUTEX) {
			if (k->count && (k->pid != pid || k->tid != tid) && syscall(SYS_tgkill, k->pid, k->tid, 0) && errno == ESRCH)
				k->count = 0; /* its owner thread has ended: abandoned */
			if (!k->count || (k->pid == pid && k->tid == tid)) { k->pid = pid; k->tid = tid; k->count++; break; }
		}
		w = ms == 0xFFFFFFFF ? 100 : end - now_ms();
		if (w <= 0) { pthread_mutex_unlock(&k->m); return 258; }
		clock_gettime(CLOCK_MONOTONIC, &t);
		w = (w > 100 ? 100 : w) * 1000000 + t.tv_nsec;
		t.tv_sec += w / 1000000000;
		t.tv_nsec = w % 1000000000;
		if (pthread_cond_timedwait(&k->c, &k->m, &t) == EOWNERDEAD) pthread_mutex_consistent(&k->m);
	}
	pthread_mutex_unlock(&k->m);
	return 0;
}

int ReleaseMutex(void *h)
{
	obj *o = h_get((uintptr_t)h, K_MUTEX);
	ksync *k;
	int ok = 0;
	if (!o) { errno = 6; return 0; }
	k = o->p;
	lk(k);
	if (k->count && k->pid == getpid() && k->tid == syscall(SYS_gettid)) {
		ok = 1;
		if (!--k->count) { k->pid = 0; pthread_cond_broadcast(&k->c); }
	}
	pthread_mutex_unlock(&k->m);
	if (!ok) errno = 288;
	return ok;
}

static int event_set(int h, int on)
{
	obj *o = h_get(h, K_EVENT);
	ksync *k;
	if (!o) return 0;
	k = o->p;
	lk(k);
	k->signaled = on;
	if (on) pthread_cond_broadcast(&k->c);
	pthread_mutex_unlock(&k->m);
	return 1;
}

int SetEventEx(int h) { return event_set(h, 1); }
int ResetEventEx(int h) { return event_set(h, 0); }

int CloseHandle(void *h)
{
	obj *o = h_get((uintptr_t)h, 0);
	if (!o || o->kind > K_MAP) { errno = 6; return 0; }
	munmap(o->p, o->size);
	close(o->fd);
	h_free((uintptr_t)h);
	return 1;
}

void *CreateFileMapping(void *file, void *attr, uint32_t protect, uint32_t sizeHigh, uint32_t sizeLow, const char *name)
{
	if ((intptr_t)file != -1 || (!sizeHigh && !sizeLow)) { errno = 87; return NULL; }
	return obj_open(K_MAP, name, ((size_t)sizeHigh << 32) | sizeLow, 0, 0);
}

/* a view is the object's own mapping, from the offset on; it lasts while the handle is open */
static obj *mapping(void *p)
{
	int i;
	for (i = 0; i < HMAX; i++)
		if (H[i] && H[i]->kind == K_MAP && (char *)p >= (char *)H[i]->p && (char *)p < (char *)H[i]->p + H[i]->size) return H[i];
	return NULL;
}

void *MapViewOfFile(void *h, uint32_t access, uint32_t offHigh, uint32_t offLow, uint32_t bytes)
{
	obj *o = h_get((uintptr_t)h, K_MAP);
	size_t off = ((size_t)offHigh << 32) | offLow;
	if (!o || off >= o->size || bytes > o->size - off) { errno = 87; return NULL; }
	return (char *)o->p + off;
}

void *UnmapViewOfFile(void *p) { return mapping(p) ? p : NULL; }

typedef struct { void *base, *allocBase; uint32_t allocProtect, regionSize, state, protect, type; } mbi;

uint32_t VirtualQuery(void *p, mbi *m, uint32_t len)
{
	uintptr_t pg = sysconf(_SC_PAGESIZE), start = (uintptr_t)p & ~(pg - 1);
	obj *o = mapping(p);
	if (!o || len < sizeof(mbi)) return 0;
	m->base = (void *)start;
	m->allocBase = o->p;
	m->allocProtect = m->protect = 4; /* PAGE_READWRITE */
	m->regionSize = (o->size + pg - 1) / pg * pg - (start - (uintptr_t)o->p);
	m->state = 0x1000;                /* MEM_COMMIT */
	m->type = 0x40000;                /* MEM_MAPPED */
	return sizeof(mbi);
}

/* ---- registry ---- */
typedef struct { char *key, *name; uint32_t type, len; unsigned char *data; } rent;
static rent *R;
static int RN;
static pthread_mutex_t RL = PTHREAD_MUTEX_INITIALIZER;
#define MARK 0xFFFFFFFFu

static int reg_load(int excl)
{
	char path[600], *line = NULL;
	size_t cap = 0;
	FILE *f;
	int fd;
	pthread_mutex_lock(&RL);
	snprintf(path, sizeof path, "%s/registry.txt", ce_dir());
	fd = open(setting("CEDEVICE_REGISTRY", path), O_RDWR | O_CREAT | O_CLOEXEC, 0666);
	if (fd < 0) { pthread_mutex_unlock(&RL); return -1; }
	flock(fd, excl ? LOCK_EX : LOCK_SH);
	f = fdopen(dup(fd), "r");
	RN = 0;
	while (getline(&line, &cap, f) > 0) {
		char *k = strtok(line, "\t\n"), *n = strtok(NULL, "\t\n"), *t = strtok(NULL, "\t\n"), *d = strtok(NULL, "\t\n");
		rent *e;
		if (!k) continue;
		R = realloc(R, (RN + 1) * sizeof(rent));
		e = &R[RN++];
		e->key = strdup(k);
		e->name = strdup(n && strcmp(n, "-") ? n : "");
		e->type = t ? strtoul(t, NULL, 10) : MARK;
		e->len = d ? strlen(d) / 2 : 0;
		e->data = malloc(e->len + 2);
		for (uint32_t i = 0; i < e->len; i++) sscanf(d + 2 * i, "%2hhx", &e->data[i]);
		e->data[e->len] = e->data[e->len + 1] = 0;
	}
	free(line);
	fclose(f);
	return fd;
}

static void reg_done(int fd, int save)
{
	int i;
	FILE *f = save ? fdopen(dup(fd), "w") : NULL;
	if (f) {
		ftruncate(fd, 0);
		rewind(f);
		for (i = 0; i < RN; i++) {
			if (!R[i].key) continue;
			fputs(R[i].key, f);
			if (R[i].type != MARK) {
				fprintf(f, "\t%s\t%u\t", *R[i].name ? R[i].name : "-", R[i].type);
				for (uint32_t j = 0; j < R[i].len; j++) fprintf(f, "%02x", R[i].data[j]);
			}
			fputc('\n', f);
		}
		fclose(f);
	}
	for (i = 0; i < RN; i++) { free(R[i].key); free(R[i].name); free(R[i].data); }
	RN = 0;
	close(fd);
	pthread_mutex_unlock(&RL);
}

static const char *roots[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };

/* full key path of a root or open key and a subkey; 0 for a bad handle */
static int keypath(uint32_t h, const char *sub, char *out, size_t n)
{
	obj *o = h_get(h, K_KEY);
	size_t l;
	if (h >= 0x80000000u && h <= 0x80000003u) snprintf(out, n, "%s", roots[h - 0x80000000u]);
	else if (o) snprintf(out, n, "%s", o->s);
	else return 0;
	while (sub && *sub == '\\') sub++;
	if (sub && *sub) { l = strlen(out); snprintf(out + l, n - l, "\\%s", sub); }
	for (l = strlen(out); l && out[l - 1] == '\\'; ) out[--l] = 0;
	return 1;
}

static int under(const char *key, const char *k) /* key is k or below it */
{
	size_t l = strlen(k);
	return !strncasecmp(key, k, l) && (!key[l] || key[l] == '\\');
}

static int key_exists(const char *k)
{
	int i;
	if (!strchr(k, '\\')) return 1;
	for (i = 0; i < RN; i++) if (R[i].key && under(R[i].key, k)) return 1;
	return 0;
}

static rent *find(const char *k, const char *name)
{
	int i;
	for (i = 0; i < RN; i++)
		if (R[i].key && R[i].type != MARK && !strcasecmp(R[i].key, k) && !strcasecmp(R[i].name, name ? name : "")) return &R[i];
	return NULL;
}

static void add(const char *k, const char *name, uint32_t type, const void *d, uint32_t len)
{
	rent *e = find(k, name);
	if (!e || type == MARK) {
		R = realloc(R, (RN + 1) * sizeof(rent));
		e = &R[RN++];
		e->key = strdup(k);
		e->name = strdup(name ? name : "");
	} else free(e->data);
	e->type = type;
	e->len = len;
	e->data = malloc(len + 2);
	if (len) memcpy(e->data, d, len);
	e->data[len] = e->data[len + 1] = 0;
}

static void drop(rent *e) { free(e->key); e->key = NULL; }

int reg_set(uint32_t root, const char *sub, const char *name, uint32_t type, const void *d, uint32_t len)
{
	char k[1024];
	int fd;
	if (!keypath(root, sub, k, sizeof k) || (fd = reg_load(1)) < 0) return 0;
	add(k, name, type, d, len);
	reg_done(fd, 1);
	return 1;
}

/* value by key: 0 ERROR_SUCCESS, 2 not found, 234 buffer too small; copies when d is given */
static int reg_get(uint32_t root, const char *sub, const char *name, uint32_t *type, void *d, uint32_t *len)
{
	char k[1024];
	rent *e;
	int fd, err = 2;
	if (!keypath(root, sub, k, sizeof k)) return 6;
	if ((fd = reg_load(0)) < 0) return 2;
	if ((e = find(k, name))) {
		err = d && *len < e->len ? 234 : 0;
		if (type) *type = e->type;
		if (d && !err) memcpy(d, e->data, e->len);
		*len = e->len;
	}
	reg_done(fd, 0);
	return err;
}

int RegCreateKeyEx(uint32_t h, const char *sub, uint32_t res, void *cls, uint32_t opt, uint32_t sam, void *sec, uint32_t *out, uint32_t *disp)
{
	char k[1024];
	obj *o;
	int fd, nh;
	if (!keypath(h, sub, k, sizeof k)) return 6;
	if ((fd = reg_load(1)) < 0) return 5;
	*disp = key_exists(k) ? 2 : 1;
	if (*disp == 1) add(k, NULL, MARK, NULL, 0);
	reg_done(fd, *disp == 1);
	if (!(nh = h_new(K_KEY, &o))) return 8;
	o->s = strdup(k);
	*out = nh;
	return 0;
}

int RegCloseKey(uint32_t h)
{
	if (!h_get(h, K_KEY)) return 6;
	h_free(h);
	return 0;
}

int RegFlushKey(uint32_t h) { return 0; }

int RegDeleteKey(uint32_t h, const char *sub)
{
	char k[1024];
	int fd, i, found = 0;
	if (!keypath(h, sub, k, sizeof k)) return 6;
	if (!strchr(k, '\\') || (fd = reg_load(1)) < 0) return 5;
	for (i = 0; i < RN; i++) if (R[i].key && under(R[i].key, k)) { drop(&R[i]); found = 1; }
	reg_done(fd, found);
	return found ? 0 : 2;
}

int RegDeleteValue(uint32_t h, const char *name)
{
	char k[1024];
	rent *e;
	int fd;
	if (!keypath(h, NULL, k, sizeof k)) return 6;
	if ((fd = reg_load(1)) < 0) return 5;
	if ((e = find(k, name))) { drop(e); if (!key_exists(k)) add(k, NULL, MARK, NULL, 0); }
	reg_done(fd, e != NULL);
	return e ? 0 : 2;
}

int RegSetValueEx(uint32_t h, const char *name, uint32_t res, uint32_t type, const void *d, uint32_t len)
{
	return reg_set(h, NULL, name, type, d, len) ? 0 : 6;
}

int RegQueryValueEx(uint32_t h, const char *name, uint32_t *res, uint32_t *type, void *d, uint32_t *len)
{
	return reg_get(h, NULL, name, type, d, len);
}

/* qa.dll's helpers: strings arrive as UTF-8 and are kept as the device keeps them, UTF-16 */
int ReadRegString(uint32_t root, const char *sub, const char *name, char *buf, int size)
{
	uint32_t type, len = 0;
	wchar16 *w;
	char *s;
	int ok;
	if (reg_get(root, sub, name, &type, NULL, &len) || (type != 1 && type != 2)) return 0;
	w = calloc(len / 2 + 1, 2);
	ok = !reg_get(root, sub, name, &type, w, &len);
	s = u8(w, len / 2);
	ok = ok && (int)strlen(s) < size;
	if (ok) strcpy(buf, s);
	free(w); free(s);
	return ok;
}

int WriteRegString(uint32_t root, const char *sub, const char *name, const char *data, int size)
{
	int n, ok;
	wchar16 *w;
	if (!data) return 0;
	n = strlen(data) + 1;
	w = malloc(n * 2);
	n = w16(data, w, n);
	ok = reg_set(root, sub, name, 1, w, (n + 1) * 2);
	free(w);
	return ok;
}

int ReadRegDword(uint32_t root, const char *sub, const char *name, uint32_t *v)
{
	uint32_t type, len = 4, d;
	if (reg_get(root, sub, name, &type, &d, &len) || type != 4 || len != 4) return 0;
	*v = d;
	return 1;
}

int WriteRegDword(uint32_t root, const char *sub, const char *name, uint32_t *v)
{
	return reg_set(root, sub, name, 4, v, 4);
}

int CreateRegKey(uint32_t root, const char *sub)
{
	uint32_t h, disp;
	if (RegCreateKeyEx(root, sub, 0, NULL, 0, 0, NULL, &h, &disp)) return 0;
	RegCloseKey(h);
	return 1;
}

int DeleteRegKey(uint32_t root, const char *sub) { return RegDeleteKey(root, sub) == 0; }

/* the names of a key's direct subkeys, NUL-separated in s */
uint32_t RegEnumKeyOpen(uint32_t root, const char *sub)
{
	char k[1024];
	obj *o;
	int fd, i, h = 0;
	size_t kl;
	if (!keypath(root, sub, k, sizeof k) || (fd = reg_load(0)) < 0) return 0;
	kl = strlen(k);
	if (key_exists(k) && (h = h_new(K_ENUM, &o))) {
		o->s = calloc(1, 1);
		for (i = 0; i < RN; i++) {
			char *c, *e, *p;
			size_t l;
			if (!R[i].key || !under(R[i].key, k) || !R[i].key[kl]) continue;
			c = R[i].key + kl + 1;
			l = (e = strchr(c, '\\')) ? (size_t)(e - c) : strlen(c);
			for (p = o->s; *p; p += strlen(p) + 1)
				if (strlen(p) == l && !strncasecmp(p, c, l)) break;
			if (*p) continue;
			o->s = realloc(o->s, o->n + l + 2);
			memcpy(o->s + o->n, c, l);
			o->s[o->n + l] = 0;
			o->n += l + 1;
			o->s[o->n] = 0;
		}
	}
	reg_done(fd, 0);
	return h;
}

int RegEnumKeyNext(uint32_t h, char *buf, uint32_t size)
{
	obj *o = h_get(h, K_ENUM);
	char *p;
	if (!o || o->pos >= o->n) return 0;
	p = o->s + o->pos;
	if (strlen(p) >= size) return 0;
	strcpy(buf, p);
	o->pos += strlen(p) + 1;
	return 1;
}

int RegEnumKeyClose(uint32_t h)
{
	if (!h_get(h, K_ENUM)) return 0;
	h_free(h);
	return 1;
}

int RegisterAppToLaunchAtBoot(const char *path, int index)
{
	char name[32];
	snprintf(name, sizeof name, "Launch%d", index);
	return WriteRegString(0x80000002u, "Init", name, path, 0);
}
