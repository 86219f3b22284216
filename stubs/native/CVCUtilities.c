/* Stand-in, not the vendor runtime: libCVCUtilities.so stands in for the native utilities library
 * "CVCUtilities" behind the UtilitiesLib P/Invoke class (a small working replacement). VPAT analysis:
 * linear access (base pointer and increments), the x/y layout and the rotation of an image plane,
 * read from the VPAT that libCVCImg hands out (GetImageVPA), so a changed table is seen as it is.
 * Settings of this process: the install directory (SetCVBDirectory, else $CVCUTILITIES_DIR, else
 * the folder of this library), the data directory ($CVCUTILITIES_DATA_DIR, else
 * ~/.evtetix/data), the default image file, the default timeout and the global flags; file name
 * placeholders (%NAME%). Stop watches (TW...) on the monotonic clock. No licence file is present;
 * there is no message queue and no DirectDraw. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>
#include "cvobject.h"
#include "cvcimg.h"

/* 0 and the plane's table, -1 for no image, -2 for an invalid plane */
static int planeVpat(void *img, int plane, uint8_t **base, CvVpaEntry **vpat, int *bpp) {
  if (!IsImage(img)) return -1;
  if (plane < 0 || plane >= ImageDimension(img)) return -2;
  GetImageVPA(img, plane, (void **)base, (void **)vpat);
  *bpp = BytesPerPixel(ImageDatatype(img, plane));
  return 0;
}

/* the constant step of the x (dir 0) or y (dir 1) offsets over count entries, 0 if none */
static intptr_t step(const CvVpaEntry *v, int count, int dir) {
  intptr_t inc = dir ? v[1].y - v[0].y : v[1].x - v[0].x;
  for (int i = 1; i < count; i++)
    if ((dir ? v[i].y - v[i - 1].y : v[i].x - v[i - 1].x) != inc) return 0;
  return inc;
}

/* 1: step of one pixel's bytes, 2: other fixed step, 0: no fixed step; -1/-2 as planeVpat */
int AnalyseXVPAT(void *img, int plane, intptr_t *increment) {
  uint8_t *base; CvVpaEntry *v; int bpp, r = planeVpat(img, plane, &base, &v, &bpp);
  intptr_t inc = r ? 0 : step(v, ImageWidth(img), 0);
  if (increment) *increment = inc;
  return r ? r : inc == 0 ? 0 : inc == bpp ? 1 : 2;
}

/* 1: step of one packed line, 2: other positive fixed step, 3: negative (bottom-up), 0: none */
int AnalyseYVPAT(void *img, int plane, intptr_t *increment) {
  uint8_t *base; CvVpaEntry *v; int bpp, r = planeVpat(img, plane, &base, &v, &bpp);
  intptr_t inc = r ? 0 : step(v, ImageHeight(img), 1);
  if (increment) *increment = inc;
  return r ? r : inc == 0 ? 0 : inc == (intptr_t)bpp * ImageWidth(img) ? 1 : inc > 0 ? 2 : 3;
}

/* quarter turns of the plane in memory: 0 when x steps along a line and y from line to line (both
 * forward), 2 with both backward, 1 (clockwise) when x steps back over lines and y forward along a
 * line, 3 the other way round; -1 for a mirrored or irregular table. Returns 0, or an error code. */
int AnalyzeVPATRotation(void *img, int plane, int *rotation) {
  uint8_t *base; CvVpaEntry *v; int bpp, r = planeVpat(img, plane, &base, &v, &bpp);
  if (r) return CvStubSetError(r == -1 ? E_NOIMAGE : E_INVALIDPLANE, "no plane %d of image %p", plane, img);
  intptr_t x = step(v, ImageWidth(img), 0), y = step(v, ImageHeight(img), 1);
  intptr_t ax = x < 0 ? -x : x, ay = y < 0 ? -y : y;
  if (rotation)
    *rotation = !x || !y ? -1 : ax < ay ? (x > 0 && y > 0 ? 0 : x < 0 && y < 0 ? 2 : -1)
                                        : (x < 0 && y > 0 ? 1 : x > 0 && y < 0 ? 3 : -1);
  return 0;
}

int GetLinearAccess(void *img, int plane, void **baseAddress, intptr_t *xInc, intptr_t *yInc) {
  uint8_t *base; CvVpaEntry *v; int bpp;
  intptr_t xi, yi;
  if (planeVpat(img, plane, &base, &v, &bpp) || AnalyseXVPAT(img, plane, &xi) <= 0 ||
      AnalyseYVPAT(img, plane, &yi) <= 0) {
    CvStubSetError(IsImage(img) ? E_INVALIDPLANE : E_NOIMAGE, "no linear access to plane %d", plane);
    return 0;
  }
  if (baseAddress) *baseAddress = base + v[0].x + v[0].y;
  if (xInc) *xInc = xi;
  if (yInc) *yInc = yi;
  return 1;
}

/* ---- settings: directories, version, default image file and global flags (this process) ---- */

/* s into buf of max characters (Ansi, or UTF-16 with w) whole or not at all */
static int putFixed(const char *s, void *buf, intptr_t max, int w) {
  size_t n = w ? CvStubUtf8ToUtf16(s, NULL, 0) : strlen(s);
  if (!buf || max < (intptr_t)n + 1) {
    CvStubSetError(E_PARAMETER, "buffer of %ld characters too small for \"%s\"", (long)max, s);
    return 0;
  }
  if (w) CvStubUtf8ToUtf16(s, buf, max); else memcpy(buf, s, n + 1);
  return 1;
}

static char cvbDirSet[PATH_MAX];

/* the install directory: SetCVBDirectory, else $CVCUTILITIES_DIR, else the folder of this library */
static const char *cvbDir(void) {
  static char own[PATH_MAX];
  const char *env = getenv("CVCUTILITIES_DIR");
  Dl_info info;
  if (*cvbDirSet) return cvbDirSet;
  if (env && *env) return env;
  if (!*own && dladdr((void *)cvbDir, &info) && info.dli_fname) {
    snprintf(own, sizeof own, "%s", info.dli_fname);
    char *slash = strrchr(own, '/');
    if (slash) *slash = 0; else strcpy(own, ".");
  }
  return own;
}

/* the data directory: $CVCUTILITIES_DATA_DIR, else ~/.evtetix/data */
static const char *dataDir(void) {
  static __thread char dir[PATH_MAX];
  const char *env = getenv("CVCUTILITIES_DATA_DIR"), *home = getenv("HOME");
  if (env && *env) return env;
  snprintf(dir, sizeof dir, "%s/.evtetix/data", home ? home : ".");
  return dir;
}

int GetCVBDirectory(char *dir, intptr_t max) { return putFixed(cvbDir(), dir, max, 0); }
int GetCVBDirectoryW(uint16_t *dir, intptr_t max) { return putFixed(cvbDir(), dir, max, 1); }
int GetCVBDataDirectory(char *dir, intptr_t max) { return putFixed(dataDir(), dir, max, 0); }
int GetCVBDataDirectoryW(uint16_t *dir, intptr_t max) { return putFixed(dataDir(), dir, max, 1); }

int SetCVBDirectory(const char *dir) {
  struct stat st;
  if (!dir || stat(dir, &st) || !S_ISDIR(st.st_mode) || strlen(dir) >= sizeof cvbDirSet)
    return CvStubSetError(E_FILEIO, "%s is no directory", dir ? dir : "(null)"), 0;
  strcpy(cvbDirSet, dir);
  return 1;
}

/* the directory of the running program */
int GetApplicationDirectoryW(uint16_t *dir, intptr_t max) {
  char exe[PATH_MAX];
  ssize_t n = readlink("/proc/self/exe", exe, sizeof exe - 1);
  if (n <= 0) return CvStubSetError(E_FILEIO, "program path unknown: %s", strerror(errno)), 0;
  exe[n] = 0;
  *strrchr(exe, '/') = 0;
  return putFixed(*exe ? exe : "/", dir, max, 1);
}

/* %NAME% placeholders: CVB_ROOT_DIR, CVB_DATA_DIR, ACTUAL_DIR (working directory), else an
 * environment variable; an unknown name stays as it is */
int TranslateFileNameW(const uint16_t *in, uint16_t *out, intptr_t max) {
  char *s = CvStubUtf16ToUtf8(in), res[4 * PATH_MAX] = "", name[256], cwd[PATH_MAX];
  size_t len = 0;
  if (!s) return CvStubSetError(E_PARAMETER, "no file name"), 0;
  for (const char *p = s; *p && len < sizeof res - 1; ) {
    const char *end = *p == '%' ? strchr(p + 1, '%') : NULL, *val = NULL;
    if (end && end - p - 1 < (int)sizeof name) {
      snprintf(name, sizeof name, "%.*s", (int)(end - p - 1), p + 1);
      val = !strcmp(name, "CVB_ROOT_DIR") ? cvbDir() : !strcmp(name, "CVB_DATA_DIR") ? dataDir()
          : !strcmp(name, "ACTUAL_DIR") ? getcwd(cwd, sizeof cwd) : getenv(name);
    }
    if (val) len += snprintf(res + len, sizeof res - len, "%s", val), p = end + 1;
    else res[len++] = *p++;
  }
  res[len < sizeof res ? len : sizeof res - 1] = 0;
  free(s);
  return putFixed(res, out, max, 1);
}

/* the stand-in carries no vendor version: 0.0.0.0, built for the process's word size */
int GetCVBVersion(char *version, intptr_t max) { return putFixed("0.0.0.0", version, max, 0); }

int GetCVBVersionEx(char *version, intptr_t max, int *osFor, int *osCurrent) {
  enum { OSI_WIN32 = 0, OSI_X64 = 2 };
  if (osFor) *osFor = sizeof(void *) == 8 ? OSI_X64 : OSI_WIN32;
  if (osCurrent) *osCurrent = sizeof(void *) == 8 ? OSI_X64 : OSI_WIN32;
  return GetCVBVersion(version, max);
}

/* no resource data in ELF files: the version is the numeric suffix of the file's real name
 * (libX.so.1.2 gives 1.2), the company is empty */
int GetFileVersionW(const uint16_t *file, uint16_t *version, uint16_t *company, intptr_t max) {
  char *name = CvStubUtf16ToUtf8(file), real[PATH_MAX];
  int ok = name && realpath(name, real);
  const char *v = ok ? strstr(strrchr(real, '/'), ".so.") : NULL;
  if (!ok) CvStubSetError(E_FILEIO, "%s: %s", name ? name : "(null)", strerror(errno));
  else if (!v) ok = 0, CvStubSetError(E_NOTPRESENT, "%s carries no version", real);
  free(name);
  return ok && putFixed(v + 4, version, max, 1) && putFixed("", company, max, 1);
}

/* no licence is present here */
int GetLicenseFile(char *file, intptr_t max) {
  if (file && max > 0) *file = 0;
  return CvStubSetError(E_NOTPRESENT, "no licence file"), 0;
}
int SetLicenseFile(const char *file) {
  return CvStubSetError(E_NOTSUPPORTED, "no licence file is used (%s)", file ? file : "(null)"), 0;
}

static char defaultImage[PATH_MAX];

int GetDefaultImageFile(char *file, intptr_t max) {
  if (!*defaultImage) return CvStubSetError(E_NOTPRESENT, "no default image file set"), 0;
  return putFixed(defaultImage, file, max, 0);
}

int SetDefaultImageFile(const char *file) {
  if (!file || strlen(file) >= sizeof defaultImage)
    return CvStubSetError(E_PARAMETER, "invalid default image file name"), 0;
  strcpy(defaultImage, file);
  return 1;
}

static int defaultTimeout = 10000; /* ms, the simulated camera's own start value (CVCDriver.c) */

int GetDefaultTimeout(int *ms) {
  if (!ms) return 0;
  *ms = defaultTimeout;
  return 1;
}

int SetDefaultTimeout(int ms) {
  if (ms <= 0) return CvStubSetError(E_PARAMETER, "timeout %d ms is not positive", ms), 0;
  defaultTimeout = ms;
  return 1;
}

/* the global flags (Win32 BOOLs), all off at start */
enum { FLAG_ASYNCACQ, FLAG_SNAPONLOAD, FLAG_PINGPONG, FLAG_DIRECTDRAW, FLAG_LOADDEFAULT, FLAG_COUNT };
static int flags[FLAG_COUNT];

static int getFlag(int f, int *val) { if (!val) return 0; *val = flags[f]; return 1; }
static int setFlag(int f, int val) { flags[f] = val != 0; return 1; }

int GetGlobalAsyncACQEnabled(int *v) { return getFlag(FLAG_ASYNCACQ, v); }
int SetGlobalAsyncACQEnabled(int v) { return setFlag(FLAG_ASYNCACQ, v); }
int GetSnapOnLoadDriver(int *v) { return getFlag(FLAG_SNAPONLOAD, v); }
int SetSnapOnLoadDriver(int v) { return setFlag(FLAG_SNAPONLOAD, v); }
int GetGlobalPingPongEnabled(int *v) { return getFlag(FLAG_PINGPONG, v); }
int SetGlobalPingPongEnabled(int v) { return setFlag(FLAG_PINGPONG, v); }
int GetGlobalDirectDrawEnabled(int *v) { return getFlag(FLAG_DIRECTDRAW, v); }
int SetGlobalDirectDrawEnabled(int v) { return setFlag(FLAG_DIRECTDRAW, v); }
int GetLoadDefaultImageFile(int *v) { return getFlag(FLAG_LOADDEFAULT, v); }
int SetLoadDefaultImageFile(int v) { return setFlag(FLAG_LOADDEFAULT, v); }

/* ---- Windows leftovers: no message queue and no DirectDraw here ---- */

void ProcessQueue(void *hwnd) { (void)hwnd; }

int CanCVBDirectDraw(void *hwnd) {
  enum { DDP_NOTINSTALLED = 2 };
  (void)hwnd;
  return DDP_NOTINSTALLED;
}

/* TRUE if the file can be read; no stand-in writes the pre-8.0 format, so *isPre8 is FALSE */
int IsPre8MTSW(const uint16_t *file, int *isPre8) {
  char *name = CvStubUtf16ToUtf8(file);
  int ok = name && access(name, R_OK) == 0;
  if (!ok) CvStubSetError(E_FILEIO, "%s: %s", name ? name : "(null)", strerror(errno));
  free(name);
  if (isPre8) *isPre8 = 0;
  return ok;
}

/* ---- stop watches: 32 per object, CLOCK_MONOTONIC, read in the object's unit ---- */

enum { TW_WATCHES = 32, TW_MICROSECONDS = 0, TW_MILLISECONDS = 1, TW_SECONDS = 2 };
typedef struct { CvObject obj; int unit; double start[TW_WATCHES]; char started[TW_WATCHES]; } TimeWatch;

static void destroyWatch(CvObject *o) { free(o); }

static TimeWatch *asWatch(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroyWatch) return h;
  CvStubSetError(E_WRONGOBJ, "%p is no time watch", h);
  return NULL;
}

static double nowUs(void) {
  struct timespec t;
  clock_gettime(CLOCK_MONOTONIC, &t);
  return t.tv_sec * 1e6 + t.tv_nsec / 1e3;
}

int TWCreate(void **watch) {
  TimeWatch *w = watch ? cvobj_alloc(sizeof(TimeWatch), CVOBJ_KIND_OTHER, destroyWatch) : NULL;
  if (watch) *watch = w;
  return w != NULL; /* unit microseconds (0) */
}

int TWCreateEx(void **watch) { return TWCreate(watch); }

int TWDestroy(void *watch) { return asWatch(watch) && cvobj_release(watch) >= 0; }

/* High with a clock resolution of 1 us or finer, else Normal */
int TWGetAccuracyLevel(void *watch, int *level) {
  struct timespec r;
  if (!asWatch(watch) || !level) return 0;
  *level = clock_getres(CLOCK_MONOTONIC, &r) ? 0 : r.tv_sec == 0 && r.tv_nsec <= 1000 ? 2 : 1;
  return 1;
}

/* (re)starts watch `index` at zero; the callers restart a watch with it, none stops one */
int TWStartStopWatch(void *watch, short index) {
  TimeWatch *w = asWatch(watch);
  if (!w || index < 0 || index >= TW_WATCHES) return 0;
  w->start[index] = nowUs(), w->started[index] = 1;
  return 1;
}

int TWReadStopWatch(void *watch, short index, double *time) {
  static const double perUnit[] = {1, 1e3, 1e6};
  TimeWatch *w = asWatch(watch);
  if (!w || !time || index < 0 || index >= TW_WATCHES || !w->started[index])
    return CvStubSetError(E_PARAMETER, "stop watch %d not started", index), 0;
  *time = (nowUs() - w->start[index]) / perUnit[w->unit];
  return 1;
}

int TWGetUnit(void *watch, int *unit) {
  TimeWatch *w = asWatch(watch);
  if (!w || !unit) return 0;
  *unit = w->unit;
  return 1;
}

int TWSetUnit(void *watch, int unit) {
  TimeWatch *w = asWatch(watch);
  if (!w || unit < TW_MICROSECONDS || unit > TW_SECONDS) return 0;
  w->unit = unit;
  return 1;
}
