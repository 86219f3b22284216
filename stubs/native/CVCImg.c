/* Stand-in, not the vendor runtime: libCVCImg.so stands in for the native image core library
 * "CVCImg" behind the ImgLib P/Invoke class, as a small working replacement. It keeps image objects
 * (width, height, planes, a data type per plane, pixel memory, a VPAT per plane and the image's
 * coordinate system), shares and releases every stand-in object (cvobject.h), reads and writes
 * pixels, and loads and saves Windows .bmp files (8-bit with palette, 24 and 32 bit colour). On these
 * images it does the library's plain work: 2x2 matrices, areas and coordinate maps; copies,
 * sub-images and plane lists (copied, or sharing the source memory through the VPAT); scaled,
 * rotated and panoramic image maps; affine, matrix, polar and callback transforms (bilinear);
 * colour transforms, white balance, normalisation, min/max and mean/variance over the planes, flat
 * field correction; histograms, local maxima, drawing and flood fill; pixel lists; overlays (the
 * lowest bit of the pixels of an overlay image); its own memory format and raw pixel export. It
 * draws images into a GDI+ graphics (the "device context" Mono's Graphics.GetHdc hands out, drawn
 * through libgdiplus) and holds the last error and the string output of all stand-ins.
 * An image's coordinate system maps image coordinates to pixel positions, p = origin + matrix * i;
 * areas are pixel positions, except in the scans asked to use the coordinate system (useCS).
 * Not done: no licence is present (no key is made), there is no clipboard, and "lossy" files are
 * written as the .bmp files it writes. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <limits.h>
#include <math.h>
#include <errno.h>
#include <dlfcn.h>
#include "cvobject.h"
#include "cvcimg.h"

#define VPAT_FRINGE 4 /* entries before index 0 and after the last pixel (C# Vpat.VpatFringe) */
#define DEG (M_PI / 180)

/* the C# structs, passed by value or by pointer */
typedef struct { double x0, y0, x1, y1, x2, y2; } Area2D; /* P0, P1, P2 */
typedef struct { double a11, a12, a21, a22; } Matrix2D;   /* row by row */
typedef struct { double ox, oy; Matrix2D m; } CoordMap;   /* AffineMatrix2D, TCoordinateMap: p = o + m * i */
typedef struct { double left, top, right, bottom; } RectD;

typedef int (*PixelUnaryCallback)(void *priv, void *pixel, int x, int y);
typedef int (*PixelBinaryCallback)(void *priv, void *pixel1, void *pixel2, int x, int y);
typedef int (*LineCallback)(void *priv, int linesToDo);
typedef void (*NonlinearCallback)(void *priv, double *x, double *y);

typedef struct {
  int dt;
  uint8_t *base;
  CvVpaEntry *vpat;      /* entry 0 */
  CvVpaEntry *vpatAlloc; /* entry -VPAT_FRINGE */
} CvPlane;

typedef struct {
  CvObject obj;
  int width, height, nplanes, colorModel;
  uint8_t *mem;
  CvPlane *planes;
  CoordMap cs;    /* image coordinates to pixel positions */
  void **owners;  /* images whose memory the planes show (maps, shared sub-images), one reference each */
  int nowners;
  void (*release)(void *base, void *user); /* images over caller memory (CreateImageFromPointer) */
  void *releaseBase, *releaseUser;
} CvImage;

enum { CM_RGBGUESS = -2, CM_MONOGUESS = -1, CM_UNKNOWN = 0, CM_MONO = 1, CM_RGB = 2, CM_LAST = 11 };
enum { DM_SET = 0, DM_AND = 1, DM_OR = 2 }; /* draw modes */

/* ---- last error (per thread) ---- */

static __thread int lastCode;
static __thread char lastText[512];
static long errorCount; /* errors reported since the library was loaded (GetCVBErrorCount) */

int CvStubSetError(int code, const char *format, ...) {
  va_list ap;
  va_start(ap, format);
  vsnprintf(lastText, sizeof lastText, format, ap);
  va_end(ap);
  __atomic_add_fetch(&errorCount, 1, __ATOMIC_RELAXED);
  return lastCode = code;
}

int CvStubGetError(const char **text) {
  if (text) *text = lastText;
  return lastCode;
}

intptr_t GetCVBErrorCount(void) { return __atomic_load_n(&errorCount, __ATOMIC_RELAXED); }

/* The text of an error code: the last error's message while it carries that code, else the code's
 * name. The string stays owned here; the caller copies it. */
const char *GetCVBErrorStringPtr(int code) {
  static const struct { int code; const char *name; } names[] = {
    {E_ERROR, "E_ERROR"}, {E_PARAMETER, "E_PARAMETER"}, {E_FILEIO, "E_FILEIO"}, {E_TIMEOUT, "E_TIMEOUT"},
    {E_MEMORY, "E_MEMORY"}, {E_INVALIDPLANE, "E_INVALIDPLANE"}, {E_DATATYPE, "E_DATATYPE"},
    {E_CAMERAPORT, "E_CAMERAPORT"}, {E_NOIMAGE, "E_NOIMAGE"}, {E_NOINTERFACE, "E_NOINTERFACE"},
    {E_BUSY, "E_BUSY"}, {E_NOTSUPPORTED, "E_NOTSUPPORTED"}, {E_ABORTED, "E_ABORTED"},
    {E_WRONGOBJ, "E_WRONGOBJ"}, {E_ACCESS, "E_ACCESS"}, {E_NOTPRESENT, "E_NOTPRESENT"}, {E_INDEX, "E_INDEX"}};
  if (code == lastCode && lastText[0]) return lastText;
  for (size_t i = 0; i < sizeof names / sizeof names[0]; i++)
    if (names[i].code == code) return names[i].name;
  return code < 0 ? "unknown error" : "no error";
}

/* ---- objects ---- */

int IsImage(void *handle) { return cvobj_is(handle, CVOBJ_KIND_IMAGE); }

int IsGrabber(void *handle) { return cvobj_is(handle, CVOBJ_KIND_DEVICE); }

int IsIUnknown(void *handle) { return cvobj_is(handle, 0); } /* any stand-in object */

int ShareObject(void *handle) { return cvobj_share(handle) > 0; }

int ReleaseObject(void **handle) {
  if (!handle || cvobj_release(*handle) < 0) return 0;
  *handle = NULL;
  return 1;
}

int ReleaseIUnknown(void *handle) { return (int)cvobj_release(handle); } /* references left, -1: none */

int RefCount(void *handle) { return cvobj_is(handle, 0) ? (int)((CvObject *)handle)->refcount : -1; }

int ShareImage(void *handle) { return IsImage(handle) ? (int)cvobj_share(handle) : -1; }

int ReleaseImage(void *handle) { return IsImage(handle) ? (int)cvobj_release(handle) : -1; }

/* ---- data types ---- */

int BitsPerPixel(int dt) { return dt & CVDT_BITS; }

int BytesPerPixel(int dt) { return (BitsPerPixel(dt) + 7) / 8; }

int IsSignedDatatype(int dt) { return (dt & CVDT_SIGNED) != 0; }

int IsFloatDatatype(int dt) { return (dt & CVDT_FLOAT) != 0; }

static int dtValid(int dt) {
  int bits = BitsPerPixel(dt);
  if (dt & CVDT_FLOAT) return bits == 32 || bits == 64;
  return bits >= 1 && bits <= 64;
}

/* the value range of an integer type */
static void dtRange(int dt, double *lo, double *hi) {
  int bits = BitsPerPixel(dt);
  *lo = (dt & CVDT_SIGNED) ? -ldexp(1, bits - 1) : 0;
  *hi = (dt & CVDT_SIGNED) ? ldexp(1, bits - 1) - 1 : ldexp(1, bits) - 1;
}

int GetDatatypeMinMaxVal(int dt, int *minVal, int *maxVal) {
  double lo, hi;
  if (!minVal || !maxVal || (dt & CVDT_FLOAT) || !dtValid(dt)) {
    CvStubSetError(E_DATATYPE, "data type %d has no integer range", dt);
    return 0;
  }
  dtRange(dt, &lo, &hi);
  *minVal = (int)fmax(lo, INT_MIN), *maxVal = (int)fmin(hi, INT_MAX);
  return 1;
}

int NumPlanesNeededPerImage(int colorModel) {
  if (colorModel == CM_MONO || colorModel == CM_MONOGUESS) return 1;
  if (colorModel == CM_RGBGUESS || (colorModel >= CM_RGB && colorModel <= CM_LAST)) return 3;
  CvStubSetError(E_PARAMETER, "unknown colour model %d", colorModel);
  return 0;
}

static double readPixel(const uint8_t *p, int dt) {
  int n = BytesPerPixel(dt);
  if (dt & CVDT_FLOAT) {
    if (n == 4) { float f; memcpy(&f, p, 4); return f; }
    double d; memcpy(&d, p, 8); return d;
  }
  uint64_t u = 0;
  for (int i = n - 1; i >= 0; i--) u = (u << 8) | p[i];
  if ((dt & CVDT_SIGNED) && n < 8 && (u >> (8 * n - 1)) & 1) u |= ~(uint64_t)0 << (8 * n);
  return (dt & CVDT_SIGNED) ? (double)(int64_t)u : (double)u;
}

/* integer types are rounded and clamped to the range of their bits */
static void writePixel(uint8_t *p, int dt, double v) {
  int n = BytesPerPixel(dt);
  if (dt & CVDT_FLOAT) {
    if (n == 4) { float f = (float)v; memcpy(p, &f, 4); } else memcpy(p, &v, 8);
    return;
  }
  double lo, hi;
  dtRange(dt, &lo, &hi);
  v = isnan(v) ? 0 : v < lo ? lo : v > hi ? hi : floor(v + 0.5);
  uint64_t u = (dt & CVDT_SIGNED) ? (v >= 0x1p63 ? (uint64_t)INT64_MAX : (uint64_t)(int64_t)v)
                                   : (v >= 0x1p64 ? UINT64_MAX : (uint64_t)v);
  for (int i = 0; i < n; i++, u >>= 8) p[i] = (uint8_t)u;
}

double CvStubReadPixel(const void *p, int datatype) { return readPixel(p, datatype); }

void CvStubWritePixel(void *p, int datatype, double value) { writePixel(p, datatype, value); }

/* ---- images ---- */

static const CoordMap identityMap = {0, 0, {1, 0, 0, 1}};

static void destroyImage(CvObject *o) {
  CvImage *img = (CvImage *)o;
  for (int i = 0; img->planes && i < img->nplanes; i++) free(img->planes[i].vpatAlloc);
  for (int i = 0; i < img->nowners; i++) cvobj_release(img->owners[i]);
  free(img->owners);
  free(img->planes);
  free(img->mem);
  if (img->release) img->release(img->releaseBase, img->releaseUser);
  free(img);
}

static int vpatLength(const CvImage *img) { return (img->width > img->height ? img->width : img->height) + 2 * VPAT_FRINGE; }

/* an image object with planes of the given data types and empty VPATs, but no pixel memory */
static CvImage *newShell(int nplanes, int width, int height, const int *dts, int colorModel) {
  if (nplanes < 1 || width < 1 || height < 1) {
    CvStubSetError(E_PARAMETER, "invalid image size %d x %d with %d planes", width, height, nplanes);
    return NULL;
  }
  for (int i = 0; i < nplanes; i++)
    if (!dtValid(dts[i])) {
      CvStubSetError(E_DATATYPE, "unsupported data type %d", dts[i]);
      return NULL;
    }
  CvImage *img = cvobj_alloc(sizeof(CvImage), CVOBJ_KIND_IMAGE, destroyImage);
  int ok = img && (img->planes = calloc(nplanes, sizeof(CvPlane)));
  if (ok) {
    img->width = width, img->height = height, img->nplanes = nplanes, img->colorModel = colorModel;
    img->cs = identityMap;
  }
  for (int i = 0; ok && i < nplanes; i++) {
    CvPlane *pl = &img->planes[i];
    pl->dt = dts[i];
    ok = (pl->vpatAlloc = malloc(vpatLength(img) * sizeof(CvVpaEntry))) != NULL;
    pl->vpat = pl->vpatAlloc + VPAT_FRINGE;
  }
  if (!ok) {
    if (img) destroyImage(&img->obj);
    CvStubSetError(E_MEMORY, "out of memory for a %d x %d image with %d planes", width, height, nplanes);
    return NULL;
  }
  return img;
}

/* dts: one data type per plane; with wrap set the planes point into wrap (no memory of their own) */
static CvImage *newImageOver(int nplanes, int width, int height, const int *dts, int colorModel, uint8_t *wrap,
                             intptr_t pitchX, intptr_t pitchY, intptr_t pitchPlane, const int *order) {
  CvImage *img = newShell(nplanes, width, height, dts, colorModel);
  if (!img) return NULL;
  size_t total = 0, pixels = (size_t)width * (size_t)height;
  for (int i = 0; i < nplanes; i++) total += pixels * BytesPerPixel(dts[i]);
  if (!wrap && !(img->mem = calloc(total, 1))) {
    destroyImage(&img->obj);
    CvStubSetError(E_MEMORY, "out of memory for a %d x %d image with %d planes", width, height, nplanes);
    return NULL;
  }
  uint8_t *base = img->mem;
  for (int i = 0, n = vpatLength(img); i < nplanes; i++) {
    CvPlane *pl = &img->planes[i];
    intptr_t bpp = wrap ? pitchX : BytesPerPixel(dts[i]), line = wrap ? pitchY : bpp * width;
    pl->base = wrap ? wrap + order[i] * pitchPlane : base;
    base += pixels * bpp;
    for (intptr_t k = -VPAT_FRINGE; k < n - VPAT_FRINGE; k++) {
      pl->vpat[k].x = k * bpp;
      pl->vpat[k].y = k * line;
    }
  }
  return img;
}

static CvImage *newImage(int nplanes, int width, int height, const int *dts, int colorModel) {
  return newImageOver(nplanes, width, height, dts, colorModel, NULL, 0, 0, 0, NULL);
}

static int guessModel(int nplanes) { return nplanes == 1 ? CM_MONOGUESS : nplanes == 3 ? CM_RGBGUESS : CM_UNKNOWN; }

/* nplanes planes of one data type */
static CvImage *newUniform(int nplanes, int width, int height, int dt) {
  int *dts = malloc((nplanes > 0 ? nplanes : 1) * sizeof(int));
  for (int i = 0; dts && i < nplanes; i++) dts[i] = dt;
  CvImage *img = dts ? newImage(nplanes, width, height, dts, guessModel(nplanes)) : NULL;
  if (!dts) CvStubSetError(E_MEMORY, "out of memory");
  free(dts);
  return img;
}

/* an empty image with the planes (data types) and colour model of src; of src's size it also takes
 * src's coordinate system */
static CvImage *newLike(const CvImage *src, int width, int height) {
  int *dts = malloc(src->nplanes * sizeof(int));
  for (int i = 0; dts && i < src->nplanes; i++) dts[i] = src->planes[i].dt;
  CvImage *img = dts ? newImage(src->nplanes, width, height, dts, src->colorModel) : NULL;
  if (!dts) CvStubSetError(E_MEMORY, "out of memory");
  if (img && width == src->width && height == src->height) img->cs = src->cs;
  free(dts);
  return img;
}

int CreateGenericImageDT(int planes, int width, int height, int datatype, void **image) {
  if (!image) return 0;
  *image = newUniform(planes, width, height, datatype);
  return *image != NULL;
}

int CreateGenericImage(int planes, int width, int height, int forceOverlay, void **image) {
  return CreateGenericImageDT(planes, width, height, 8 | (forceOverlay ? CVDT_OVERLAY : 0), image);
}

static CvImage *asImage(void *h) {
  if (IsImage(h)) return (CvImage *)h;
  CvStubSetError(E_NOIMAGE, "handle %p is no image", h);
  return NULL;
}

static CvPlane *asPlane(void *h, int plane) {
  CvImage *img = asImage(h);
  if (!img) return NULL;
  if (plane >= 0 && plane < img->nplanes) return &img->planes[plane];
  CvStubSetError(E_INVALIDPLANE, "plane %d is not in 0..%d", plane, img->nplanes - 1);
  return NULL;
}

int ImageWidth(void *image) { CvImage *img = asImage(image); return img ? img->width : 0; }

int ImageHeight(void *image) { CvImage *img = asImage(image); return img ? img->height : 0; }

int ImageDimension(void *image) { CvImage *img = asImage(image); return img ? img->nplanes : 0; }

int ImageColorModel(void *image) { CvImage *img = asImage(image); return img ? img->colorModel : CM_UNKNOWN; }

int ImageDatatype(void *image, int plane) { CvPlane *pl = asPlane(image, plane); return pl ? pl->dt : 0; }

int HasOverlay(void *image) { CvPlane *pl = asPlane(image, 0); return pl && (pl->dt & CVDT_OVERLAY) != 0; }

/* every plane holds 8-bit unsigned integers (overlay or not) */
int IsAll8Bit(void *image) {
  CvImage *img = asImage(image);
  for (int i = 0; img && i < img->nplanes; i++)
    if ((img->planes[i].dt & ~CVDT_OVERLAY) != 8) return 0;
  return img != NULL;
}

/* every plane carries the overlay flag */
int IsOverlayImage(void *image) {
  CvImage *img = asImage(image);
  for (int i = 0; img && i < img->nplanes; i++)
    if (!(img->planes[i].dt & CVDT_OVERLAY)) return 0;
  return img != NULL;
}

int GetImageVPA(void *image, int plane, void **base, void **vpat) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl) return 0;
  if (base) *base = pl->base;
  if (vpat) *vpat = pl->vpat;
  return 1;
}

static uint8_t *pix(const CvPlane *pl, int x, int y) { return pl->base + pl->vpat[x].x + pl->vpat[y].y; }
static double rd(const CvPlane *pl, int x, int y) { return readPixel(pix(pl, x, y), pl->dt); }
static void wr(const CvPlane *pl, int x, int y, double v) { writePixel(pix(pl, x, y), pl->dt, v); }

static void copyPix(const CvPlane *d, int dx, int dy, const CvPlane *s, int sx, int sy) {
  if (d->dt == s->dt) memcpy(pix(d, dx, dy), pix(s, sx, sy), BytesPerPixel(s->dt));
  else wr(d, dx, dy, rd(s, sx, sy));
}

static int inside(const CvImage *img, int x, int y) { return x >= 0 && y >= 0 && x < img->width && y < img->height; }

/* pixel address through the VPAT, NULL (with the error set) outside the image */
static uint8_t *pixelAt(void *image, int plane, int x, int y, int *dt) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl) return NULL;
  CvImage *img = (CvImage *)image;
  if (!inside(img, x, y)) {
    CvStubSetError(E_PARAMETER, "pixel (%d, %d) is outside the %d x %d image", x, y, img->width, img->height);
    return NULL;
  }
  *dt = pl->dt;
  return pix(pl, x, y);
}

void *CvStubPixelAt(void *image, int plane, int x, int y, int *datatype) {
  int dt;
  uint8_t *p = pixelAt(image, plane, x, y, &dt);
  if (p && datatype) *datatype = dt;
  return p;
}

double CvStubGetPixel(void *image, int plane, int x, int y) {
  int dt;
  const uint8_t *p = pixelAt(image, plane, x, y, &dt);
  return readPixel(p, dt);
}

void CvStubSetPixel(void *image, int plane, int x, int y, double value) {
  int dt;
  uint8_t *p = pixelAt(image, plane, x, y, &dt);
  writePixel(p, dt, value);
}

double *CvStubPlanesToDoubles(void *image, int plane, int count) {
  CvImage *img = asImage(image);
  if (!img) return NULL;
  if (plane < 0 || count < 1 || plane + count > img->nplanes) {
    CvStubSetError(E_INVALIDPLANE, "planes %d..%d are not in 0..%d", plane, plane + count - 1, img->nplanes - 1);
    return NULL;
  }
  double *v = malloc(sizeof(double) * img->width * img->height * count), *o = v;
  if (!v) CvStubSetError(E_MEMORY, "out of memory for %d planes of %d x %d", count, img->width, img->height);
  for (int k = plane; v && k < plane + count; k++) {
    CvPlane *pl = &img->planes[k];
    for (int y = 0; y < img->height; y++)
      for (int x = 0; x < img->width; x++) *o++ = readPixel(pl->base + pl->vpat[x].x + pl->vpat[y].y, pl->dt);
  }
  return v;
}

void CvStubDoublesToPlane(void *image, int plane, const double *values) {
  CvPlane *pl = asPlane(image, plane);
  CvImage *img = (CvImage *)image;
  for (int y = 0; pl && y < img->height; y++)
    for (int x = 0; x < img->width; x++) writePixel(pl->base + pl->vpat[x].x + pl->vpat[y].y, pl->dt, *values++);
}

int GetPixel(void *image, int plane, int x, int y, int *value) {
  int dt;
  uint8_t *p = pixelAt(image, plane, x, y, &dt);
  if (!p || !value) return 0;
  *value = (int)(long long)readPixel(p, dt);
  return 1;
}

int SetPixel(void *image, int plane, int x, int y, const int *value) {
  int dt;
  uint8_t *p = pixelAt(image, plane, x, y, &dt);
  if (!p || !value) return 0;
  writePixel(p, dt, *value);
  return 1;
}

int PixVal(void *image, int plane, int x, int y) {
  int v = 0;
  GetPixel(image, plane, x, y, &v);
  return v;
}

/* ---- views: images whose planes show other images' memory through their VPATs ---- */

/* continues a view's tables beyond its pixels (x: width, y: height) with the step at each end */
static void extendVpat(const CvImage *img, CvPlane *pl) {
  int n = vpatLength(img) - VPAT_FRINGE, w = img->width, h = img->height;
  CvVpaEntry *v = pl->vpat;
  intptr_t sx0 = w > 1 ? v[1].x - v[0].x : 0, sx1 = w > 1 ? v[w - 1].x - v[w - 2].x : 0;
  intptr_t sy0 = h > 1 ? v[1].y - v[0].y : 0, sy1 = h > 1 ? v[h - 1].y - v[h - 2].y : 0;
  for (int k = -VPAT_FRINGE; k < 0; k++) v[k].x = v[0].x + k * sx0, v[k].y = v[0].y + k * sy0;
  for (int k = w; k < n; k++) v[k].x = v[w - 1].x + (k - w + 1) * sx1;
  for (int k = h; k < n; k++) v[k].y = v[h - 1].y + (k - h + 1) * sy1;
}

/* the view keeps a reference to src, whose memory it shows */
static int addOwner(CvImage *view, CvImage *src) {
  void **o = realloc(view->owners, (view->nowners + 1) * sizeof(void *));
  if (!o) return CvStubSetError(E_MEMORY, "out of memory"), 0;
  view->owners = o;
  view->owners[view->nowners++] = src;
  cvobj_share(src);
  return 1;
}

/* plane i of the result shows (or, without share, copies) plane planes[i] of images[i]: its top
 * left width x height pixels */
static CvImage *planeList(CvImage **images, const int *planes, int n, int width, int height, int share,
                          int colorModel) {
  int *dts = malloc((n > 0 ? n : 1) * sizeof(int));
  for (int i = 0; dts && i < n; i++) dts[i] = images[i]->planes[planes[i]].dt;
  CvImage *img = !dts ? NULL : share ? newShell(n, width, height, dts, colorModel)
                                     : newImage(n, width, height, dts, colorModel);
  if (!dts) CvStubSetError(E_MEMORY, "out of memory");
  free(dts);
  for (int i = 0; img && i < n; i++) {
    CvPlane *d = &img->planes[i], *s = &images[i]->planes[planes[i]];
    if (share) {
      d->base = s->base;
      for (int k = 0; k < width; k++) d->vpat[k].x = s->vpat[k].x;
      for (int k = 0; k < height; k++) d->vpat[k].y = s->vpat[k].y;
      extendVpat(img, d);
      if (!addOwner(img, images[i])) ReleaseImage(img), img = NULL;
    } else
      for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++) copyPix(d, x, y, s, x, y);
  }
  if (img && n > 0) img->cs = images[0]->cs;
  return img;
}

/* the planes first..first+count-1 of src */
static CvImage *planeRange(CvImage *src, int first, int count, int share, int colorModel) {
  int *planes = malloc(src->nplanes * sizeof(int));
  CvImage **images = malloc(src->nplanes * sizeof(CvImage *));
  for (int i = 0; planes && images && i < count; i++) images[i] = src, planes[i] = first + i;
  CvImage *img = planes && images ? planeList(images, planes, count, src->width, src->height, share, colorModel) : NULL;
  if (!planes || !images) CvStubSetError(E_MEMORY, "out of memory");
  free(planes), free(images);
  return img;
}

int CreateDuplicateImageEx(void *in, void **out) {
  CvImage *src = asImage(in);
  if (!out || !src) return 0;
  *out = planeRange(src, 0, src->nplanes, 0, src->colorModel);
  return *out != NULL;
}

int CreateDuplicateImage(void *in, void **out) { return CreateDuplicateImageEx(in, out); }

int CreateImageSubList(void *in, int plane, int count, int share, void **out) {
  CvImage *src = asImage(in);
  if (!out || !src) return 0;
  *out = NULL;
  if (plane < 0 || count < 1 || plane + count > src->nplanes)
    return CvStubSetError(E_INVALIDPLANE, "planes %d..%d are not in 0..%d", plane, plane + count - 1, src->nplanes - 1), 0;
  *out = planeRange(src, plane, count, share, count == src->nplanes ? src->colorModel : guessModel(count));
  return *out != NULL;
}

int CreateImageDeleteList(void *in, int plane, int count, int share, void **out) {
  CvImage *src = asImage(in);
  if (!out || !src) return 0;
  *out = NULL;
  if (plane < 0 || count < 1 || plane + count > src->nplanes || count == src->nplanes)
    return CvStubSetError(E_INVALIDPLANE, "cannot delete planes %d..%d of %d", plane, plane + count - 1, src->nplanes), 0;
  int n = src->nplanes - count, planes[n];
  CvImage *images[n];
  for (int i = 0; i < n; i++) images[i] = src, planes[i] = i < plane ? i : i + count;
  *out = planeList(images, planes, n, src->width, src->height, share, guessModel(n));
  return *out != NULL;
}

/* the planes of image2 inserted before plane `plane` of image1; sizes must agree unless intersect
 * (then the common top left part) */
int CreateImageInsertList(void *image1, void *image2, int plane, int share, int intersect, void **out) {
  CvImage *a = asImage(image1), *b = a ? asImage(image2) : NULL;
  if (!out || !b) return 0;
  *out = NULL;
  if (plane < 0 || plane > a->nplanes)
    return CvStubSetError(E_INVALIDPLANE, "cannot insert at plane %d of %d", plane, a->nplanes), 0;
  if (!intersect && (a->width != b->width || a->height != b->height))
    return CvStubSetError(E_PARAMETER, "image sizes differ: %d x %d and %d x %d", a->width, a->height, b->width, b->height), 0;
  int n = a->nplanes + b->nplanes, planes[n];
  CvImage *images[n];
  for (int i = 0; i < n; i++) {
    int fromB = i >= plane && i < plane + b->nplanes;
    images[i] = fromB ? b : a;
    planes[i] = fromB ? i - plane : i < plane ? i : i - b->nplanes;
  }
  *out = planeList(images, planes, n, a->width < b->width ? a->width : b->width,
                   a->height < b->height ? a->height : b->height, share, guessModel(n));
  return *out != NULL;
}

int CreateConcatenatedImage(void **handles, intptr_t count, int share, void **out) {
  if (!out) return 0;
  *out = NULL;
  if (!handles || count < 1) return CvStubSetError(E_PARAMETER, "no images to concatenate"), 0;
  int n = 0;
  for (intptr_t i = 0; i < count; i++) {
    CvImage *img = asImage(handles[i]);
    if (!img) return 0;
    if (img->width != ((CvImage *)handles[0])->width || img->height != ((CvImage *)handles[0])->height)
      return CvStubSetError(E_PARAMETER, "image %d differs in size from image 0", (int)i), 0;
    n += img->nplanes;
  }
  int planes[n], k = 0;
  CvImage *images[n];
  for (intptr_t i = 0; i < count; i++)
    for (int p = 0; p < ((CvImage *)handles[i])->nplanes; p++) images[k] = handles[i], planes[k++] = p;
  *out = planeList(images, planes, n, images[0]->width, images[0]->height, share, guessModel(n));
  return *out != NULL;
}

int CreateCompatibleImage(void *in, int width, int height, int forceOverlay, void **out) {
  CvImage *src = asImage(in);
  if (!out || !src) return 0;
  CvImage *img = newLike(src, width, height);
  for (int i = 0; img && forceOverlay && i < img->nplanes; i++) img->planes[i].dt |= CVDT_OVERLAY;
  if (img) img->cs = src->cs;
  *out = img;
  return img != NULL;
}

/* a view of every plane of src whose pixel (x, y) is src's pixel (xs[x], ys[y]) (xs/ys: entries of
 * the x or y table, chosen by xFromY/yFromX for rotations) */
static CvImage *mapView(CvImage *src, int width, int height, const int *xs, int xFromY, const int *ys, int yFromX) {
  int *dts = malloc(src->nplanes * sizeof(int));
  for (int i = 0; dts && i < src->nplanes; i++) dts[i] = src->planes[i].dt;
  CvImage *img = dts ? newShell(src->nplanes, width, height, dts, src->colorModel) : NULL;
  if (!dts) CvStubSetError(E_MEMORY, "out of memory");
  free(dts);
  for (int i = 0; img && i < img->nplanes; i++) {
    CvPlane *d = &img->planes[i], *s = &src->planes[i];
    d->base = s->base;
    for (int k = 0; k < width; k++) d->vpat[k].x = xFromY ? s->vpat[xs[k]].y : s->vpat[xs[k]].x;
    for (int k = 0; k < height; k++) d->vpat[k].y = yFromX ? s->vpat[ys[k]].x : s->vpat[ys[k]].y;
    extendVpat(img, d);
  }
  if (img && !addOwner(img, src)) ReleaseImage(img), img = NULL;
  return img;
}

/* src's rectangle (corners included) scaled to width x height, sharing src's memory */
int CreateImageMap(void *in, int left, int top, int right, int bottom, int width, int height, void **out) {
  CvImage *src = asImage(in);
  if (!out || !src) return 0;
  *out = NULL;
  if (left < 0 || top < 0 || right < left || bottom < top || right >= src->width || bottom >= src->height || width < 1 || height < 1)
    return CvStubSetError(E_PARAMETER, "cannot map (%d, %d)-(%d, %d) of a %d x %d image to %d x %d", left, top,
                          right, bottom, src->width, src->height, width, height), 0;
  int xs[width], ys[height];
  for (int k = 0; k < width; k++) xs[k] = left + (int)((long long)k * (right - left + 1) / width);
  for (int k = 0; k < height; k++) ys[k] = top + (int)((long long)k * (bottom - top + 1) / height);
  *out = mapView(src, width, height, xs, 0, ys, 0);
  return *out != NULL;
}

/* src turned by rotation * 90 degrees (1: clockwise on screen, as RotationMatrix(90) turns the x
 * axis into the downward y axis), sharing src's memory */
int CreateRotatedImageMap(void *in, int rotation, void **out) {
  CvImage *src = asImage(in);
  if (!out || !src) return 0;
  *out = NULL;
  if (rotation < 0 || rotation > 3) return CvStubSetError(E_PARAMETER, "rotation %d is not 0..3", rotation), 0;
  int w = src->width, h = src->height, odd = rotation % 2, ow = odd ? h : w, oh = odd ? w : h;
  int xs[ow], ys[oh];
  /* 90: new (x, y) = old (y, h-1-x); 180: old (w-1-x, h-1-y); 270: old (w-1-y, x) */
  for (int k = 0; k < ow; k++) xs[k] = rotation == 1 ? h - 1 - k : rotation == 2 ? w - 1 - k : k;
  for (int k = 0; k < oh; k++) ys[k] = rotation == 2 ? h - 1 - k : rotation == 3 ? w - 1 - k : k;
  *out = mapView(src, ow, oh, xs, odd, ys, odd);
  return *out != NULL;
}

/* a and b side by side (mode 0) or b below a (mode 1), sharing their memory; the planes must agree
 * and so must the offsets of the shared direction (same line pitch for mode 0) */
int CreatePanoramicImageMap(void *imageA, void *imageB, int mode, void **out) {
  CvImage *a = asImage(imageA), *b = a ? asImage(imageB) : NULL;
  if (!out || !b) return 0;
  *out = NULL;
  int across = mode == 0, ok = (mode == 0 || mode == 1) && a->nplanes == b->nplanes &&
                                (across ? a->height == b->height : a->width == b->width);
  for (int i = 0; ok && i < a->nplanes; i++) {
    CvPlane *pa = &a->planes[i], *pb = &b->planes[i];
    ok = pa->dt == pb->dt;
    for (int k = 0; ok && k < (across ? a->height : a->width); k++)
      ok = across ? pa->vpat[k].y == pb->vpat[k].y : pa->vpat[k].x == pb->vpat[k].x;
  }
  if (!ok) return CvStubSetError(E_NOTSUPPORTED, "images of %d x %d and %d x %d cannot be joined in mode %d", a->width,
                                 a->height, b->width, b->height, mode), 0;
  int w = across ? a->width + b->width : a->width, h = across ? a->height : a->height + b->height;
  int *dts = malloc(a->nplanes * sizeof(int));
  for (int i = 0; dts && i < a->nplanes; i++) dts[i] = a->planes[i].dt;
  CvImage *img = dts ? newShell(a->nplanes, w, h, dts, a->colorModel) : NULL;
  if (!dts) CvStubSetError(E_MEMORY, "out of memory");
  free(dts);
  for (int i = 0; img && i < img->nplanes; i++) {
    CvPlane *d = &img->planes[i], *pa = &a->planes[i], *pb = &b->planes[i];
    intptr_t jump = pb->base - pa->base; /* b's pixels are reached from a's base */
    d->base = pa->base;
    for (int k = 0; k < w; k++) d->vpat[k].x = k < a->width ? pa->vpat[k].x : jump + pb->vpat[k - a->width].x;
    for (int k = 0; k < h; k++) d->vpat[k].y = k < a->height ? pa->vpat[k].y : jump + pb->vpat[k - a->height].y;
    extendVpat(img, d);
  }
  if (img && !(addOwner(img, a) && addOwner(img, b))) ReleaseImage(img), img = NULL;
  *out = img;
  return img != NULL;
}

/* Returns 0 or a negative error code. The planes lie at mem + planeOrder[i] * pitchPlane; pixel
 * (x, y) of a plane at x * pitchX + y * pitchY. release(mem, user) runs when the image goes. */
int CreateImageFromPointer(void *mem, intptr_t memSize, int width, int height, int numPlanes, int dataType,
                           intptr_t pitchX, intptr_t pitchY, intptr_t pitchPlane, const int *planeOrder,
                           void (*release)(void *, void *), void *user, void **imageOut) {
  if (!imageOut || !mem || !planeOrder || numPlanes < 1 || numPlanes > 64)
    return CvStubSetError(E_PARAMETER, "invalid arguments for an image over memory");
  int dts[64];
  for (int i = 0; i < numPlanes; i++) dts[i] = dataType;
  CvImage *img = newImageOver(numPlanes, width, height, dts, numPlanes == 3 ? CM_RGBGUESS : CM_MONOGUESS,
                              mem, pitchX, pitchY, pitchPlane, planeOrder);
  *imageOut = img;
  if (!img) return lastCode;
  img->release = release, img->releaseBase = mem, img->releaseUser = user;
  (void)memSize;
  return 0;
}

/* ---- matrices, coordinate maps and areas ---- */

static Matrix2D matMul(Matrix2D a, Matrix2D b) {
  return (Matrix2D){a.a11 * b.a11 + a.a12 * b.a21, a.a11 * b.a12 + a.a12 * b.a22,
                    a.a21 * b.a11 + a.a22 * b.a21, a.a21 * b.a12 + a.a22 * b.a22};
}

static double matDet(Matrix2D m) { return m.a11 * m.a22 - m.a12 * m.a21; }

static int matInvert(Matrix2D m, Matrix2D *inv) {
  double d = matDet(m);
  if (d == 0 || !isfinite(d)) return CvStubSetError(E_PARAMETER, "the matrix has no inverse"), 0;
  *inv = (Matrix2D){m.a22 / d, -m.a12 / d, -m.a21 / d, m.a11 / d};
  return 1;
}

static void cmApply(const CoordMap *c, double x, double y, double *ox, double *oy) {
  double rx = c->ox + c->m.a11 * x + c->m.a12 * y, ry = c->oy + c->m.a21 * x + c->m.a22 * y;
  *ox = rx, *oy = ry;
}

/* a after b: p -> a(b(p)) */
static CoordMap cmCompose(CoordMap a, CoordMap b) {
  CoordMap r = {0, 0, matMul(a.m, b.m)};
  cmApply(&a, b.ox, b.oy, &r.ox, &r.oy);
  return r;
}

static int cmInvert(CoordMap c, CoordMap *inv) {
  Matrix2D m;
  if (!matInvert(c.m, &m)) return 0;
  *inv = (CoordMap){0, 0, m};
  cmApply(inv, -c.ox, -c.oy, &inv->ox, &inv->oy);
  return 1;
}

static Area2D areaMap(Area2D a, const CoordMap *c) {
  Area2D r;
  cmApply(c, a.x0, a.y0, &r.x0, &r.y0);
  cmApply(c, a.x1, a.y1, &r.x1, &r.y1);
  cmApply(c, a.x2, a.y2, &r.x2, &r.y2);
  return r;
}

/* minx, miny, maxx, maxy of the parallelogram P0, P1, P2, P1 + P2 - P0 */
static void areaBounds(Area2D a, double *b) {
  double xs[4] = {a.x0, a.x1, a.x2, a.x1 + a.x2 - a.x0}, ys[4] = {a.y0, a.y1, a.y2, a.y1 + a.y2 - a.y0};
  b[0] = b[2] = xs[0], b[1] = b[3] = ys[0];
  for (int i = 1; i < 4; i++) {
    b[0] = fmin(b[0], xs[i]), b[2] = fmax(b[2], xs[i]);
    b[1] = fmin(b[1], ys[i]), b[3] = fmax(b[3], ys[i]);
  }
}

static Area2D rectArea(double left, double top, double right, double bottom) {
  return (Area2D){left, top, right, top, left, bottom};
}

double Argument(double x, double y) { return atan2(y, x) / DEG; } /* degrees, -180..180 */

void SetMatrix(double a11, double a12, double a21, double a22, Matrix2D *m) { *m = (Matrix2D){a11, a12, a21, a22}; }

void RotationMatrix(double angle, Matrix2D *m) {
  double c = cos(angle * DEG), s = sin(angle * DEG);
  *m = (Matrix2D){c, -s, s, c};
}

double MatrixDeterminant(Matrix2D m) { return matDet(m); }

int InverseMatrix(Matrix2D m, Matrix2D *inv) { return inv && matInvert(m, inv); }

void MultiplyMatrices(Matrix2D lhs, Matrix2D rhs, Matrix2D *res) { *res = matMul(lhs, rhs); }

void MatrixRTransform(double x, double y, Matrix2D m, double *ox, double *oy) {
  CoordMap c = {0, 0, m};
  cmApply(&c, x, y, ox, oy);
}

void MatrixITransform(int x, int y, Matrix2D m, int *ox, int *oy) {
  double rx, ry;
  MatrixRTransform(x, y, m, &rx, &ry);
  *ox = (int)floor(rx + 0.5), *oy = (int)floor(ry + 0.5);
}

void MatrixTransformArea(Area2D in, Matrix2D m, Area2D *out) {
  CoordMap c = {0, 0, m};
  *out = areaMap(in, &c);
}

void InitCoordinateMap(CoordMap *c) { *c = identityMap; }

int InverseCoordinateMap(CoordMap in, CoordMap *out) { return out && cmInvert(in, out); }

void ComposeCoordinateMaps(CoordMap a, CoordMap b, CoordMap *out) { *out = cmCompose(a, b); }

/* the matrix is the identity: the map only moves (the translation itself is not asked) */
int CoordinateMapIsTranslation(CoordMap c) { return c.m.a11 == 1 && c.m.a12 == 0 && c.m.a21 == 0 && c.m.a22 == 1; }

void CoordinateMapTransform(double x, double y, CoordMap c, double *ox, double *oy) { cmApply(&c, x, y, ox, oy); }

int CoordinateMapInverseTransform(double x, double y, CoordMap c, double *ox, double *oy) {
  CoordMap inv;
  if (!cmInvert(c, &inv)) return 0;
  cmApply(&inv, x, y, ox, oy);
  return 1;
}

void CoordinateMapTransformArea(Area2D in, CoordMap c, Area2D *out) { *out = areaMap(in, &c); }

int CoordinateMapInverseTransformArea(Area2D in, CoordMap c, Area2D *out) {
  CoordMap inv;
  if (!cmInvert(c, &inv)) return 0;
  *out = areaMap(in, &inv);
  return 1;
}

/* the bounding rectangle of the area mapped by c */
void BoundingRectangle(Area2D area, CoordMap c, RectD *out) {
  double b[4];
  areaBounds(areaMap(area, &c), b);
  *out = (RectD){b[0], b[1], b[2], b[3]};
}

void SetArea(double x0, double y0, double x1, double y1, double x2, double y2, Area2D *a) {
  *a = (Area2D){x0, y0, x1, y1, x2, y2};
}

void SetRectArea(double left, double top, double right, double bottom, Area2D *a) { *a = rectArea(left, top, right, bottom); }

/* ---- the image's coordinate system ---- */

int GetImageCoordinates(void *image, CoordMap *c) {
  CvImage *img = asImage(image);
  if (img && c) *c = img->cs;
  return img && c;
}

int SetImageCoordinates(void *image, CoordMap c) {
  CvImage *img = asImage(image);
  if (img) img->cs = c;
  return img != NULL;
}

int GetImageOrigin(void *image, double *x, double *y) {
  CvImage *img = asImage(image);
  if (img && x && y) *x = img->cs.ox, *y = img->cs.oy;
  return img && x && y;
}

int SetImageOrigin(void *image, double x, double y) {
  CvImage *img = asImage(image);
  if (img) img->cs.ox = x, img->cs.oy = y;
  return img != NULL;
}

/* image coordinates to pixels (toPixel) or back; on failure the point stays as it is */
static int convertPoint(void *image, int toPixel, double x, double y, double *ox, double *oy) {
  CvImage *img = asImage(image);
  CoordMap c;
  *ox = x, *oy = y;
  if (!img || !(toPixel ? (c = img->cs, 1) : cmInvert(img->cs, &c))) return 0;
  cmApply(&c, x, y, ox, oy);
  return 1;
}

static int convertArea(void *image, int toPixel, Area2D in, Area2D *out) {
  CvImage *img = asImage(image);
  CoordMap c;
  *out = in;
  if (!img || !(toPixel ? (c = img->cs, 1) : cmInvert(img->cs, &c))) return 0;
  *out = areaMap(in, &c);
  return 1;
}

void ImageToPixel(void *image, double x, double y, double *ox, double *oy) { convertPoint(image, 1, x, y, ox, oy); }

int ImageToPixelCoordinates(void *image, double x, double y, double *ox, double *oy) { return convertPoint(image, 1, x, y, ox, oy); }

void PixelToImage(void *image, double x, double y, double *ox, double *oy) { convertPoint(image, 0, x, y, ox, oy); }

int PixelToImageCoordinates(void *image, double x, double y, double *ox, double *oy) { return convertPoint(image, 0, x, y, ox, oy); }

void ImageAreaToPixel(void *image, Area2D in, Area2D *out) { convertArea(image, 1, in, out); }

void PixelAreaToImage(void *image, Area2D in, Area2D *out) { convertArea(image, 0, in, out); }

/* the whole image as an area (pixel positions) */
int MaxImageArea(void *image, Area2D *area) {
  CvImage *img = asImage(image);
  if (img && area) *area = rectArea(0, 0, img->width - 1, img->height - 1);
  return img && area;
}

/* ---- scanning areas ---- */

/* Visits the pixels of the area (the parallelogram P0, P0 + (P1 - P0), P0 + (P2 - P0), corners
 * included) inside the image, line by line, every (1000 / density)th pixel and line. visit returns
 * 1 to go on, 0 to stop, -1 to pass the pixel by uncounted. Returns the number of pixels visited,
 * or a negative error code. */
static int scanArea(void *image, int plane, Area2D a, int density,
                    int (*visit)(void *ctx, uint8_t *p, int x, int y, int dt), void *ctx,
                    LineCallback startLine, LineCallback endLine, void *priv) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl) return lastCode;
  CvImage *img = (CvImage *)image;
  double ux = a.x1 - a.x0, uy = a.y1 - a.y0, vx = a.x2 - a.x0, vy = a.y2 - a.y0;
  double det = ux * vy - uy * vx, eps = 1e-9, b[4];
  areaBounds(a, b);
  int x0 = (int)fmax(0, ceil(b[0] - eps)), x1 = (int)fmin(img->width - 1, floor(b[2] + eps));
  int y0 = (int)fmax(0, ceil(b[1] - eps)), y1 = (int)fmin(img->height - 1, floor(b[3] + eps));
  int step = density > 0 && density < 1000 ? (1000 + density - 1) / density : 1, count = 0;
  for (int y = y0; y <= y1; y += step) {
    if (startLine && !startLine(priv, (y1 - y) / step + 1)) break;
    for (int x = x0; x <= x1; x += step) {
      if (fabs(det) > eps) { /* a degenerate area (line or point) is its bounding box */
        double s = ((x - a.x0) * vy - (y - a.y0) * vx) / det, t = (ux * (y - a.y0) - uy * (x - a.x0)) / det;
        if (s < -eps || s > 1 + eps || t < -eps || t > 1 + eps) continue;
      }
      int r = visit(ctx, pix(pl, x, y), x, y, pl->dt);
      if (r >= 0) count++;
      if (r == 0) return count;
    }
    if (endLine && !endLine(priv, (y1 - y) / step)) break;
  }
  return count;
}

static int initVisit(void *ctx, uint8_t *p, int x, int y, int dt) {
  writePixel(p, dt, *(double *)ctx);
  return 1;
}

int InitializeImageAreaEx(void *image, int plane, Area2D area, double value) {
  return scanArea(image, plane, area, 1000, initVisit, &value, NULL, NULL, NULL) >= 0;
}

int InitializeImageArea(void *image, int plane, Area2D area, int value) {
  return InitializeImageAreaEx(image, plane, area, value);
}

/* the scans: one image (unary) or two (binary, the second one's pixel at (x + dx, y + dy), pixels
 * without one are passed by); plane < 0: the callback gets an array of the pixel's plane pointers */
typedef struct {
  CvImage *a, *b;
  int pa, pb, dx, dy;
  PixelUnaryCallback unary;
  PixelBinaryCallback binary;
  void *priv, **ptrsA, **ptrsB;
} ScanCtx;

static void *scanPixel(CvImage *img, int plane, void **ptrs, int x, int y) {
  if (plane >= 0) return pix(&img->planes[plane], x, y);
  for (int i = 0; i < img->nplanes; i++) ptrs[i] = pix(&img->planes[i], x, y);
  return ptrs;
}

static int scanVisit(void *ctx, uint8_t *p, int x, int y, int dt) {
  ScanCtx *c = ctx;
  void *pa = scanPixel(c->a, c->pa, c->ptrsA, x, y);
  if (!c->b) return c->unary(c->priv, pa, x, y) != 0;
  if (!inside(c->b, x + c->dx, y + c->dy)) return -1;
  return c->binary(c->priv, pa, scanPixel(c->b, c->pb, c->ptrsB, x + c->dx, y + c->dy), x, y) != 0;
}

static int scan(void *image1, void *image2, int plane1, int plane2, Area2D area, int density, int dx, int dy,
                int useCS, PixelUnaryCallback unary, PixelBinaryCallback binary, LineCallback startLine,
                LineCallback endLine, void *priv) {
  ScanCtx c = {asImage(image1), NULL, plane1, plane2, dx, dy, unary, binary, priv, NULL, NULL};
  if (!c.a || (plane1 >= 0 && !asPlane(image1, plane1))) return lastCode;
  if (binary && (!(c.b = asImage(image2)) || (plane2 >= 0 && !asPlane(image2, plane2)))) return lastCode;
  if (!unary && !binary) return CvStubSetError(E_PARAMETER, "no pixel callback");
  void *ptrsA[c.a->nplanes], *ptrsB[c.b ? c.b->nplanes : 1];
  c.ptrsA = ptrsA, c.ptrsB = ptrsB;
  if (useCS) area = areaMap(area, &c.a->cs);
  return scanArea(image1, plane1 < 0 ? 0 : plane1, area, density, scanVisit, &c, startLine, endLine, priv);
}

int ScanPlaneUnary(void *image, int plane, Area2D area, int density, int useCS, PixelUnaryCallback pixelCallback,
                   LineCallback startLine, LineCallback endLine, void *priv) {
  if (plane < 0) return CvStubSetError(E_INVALIDPLANE, "plane %d is no plane", plane);
  return scan(image, NULL, plane, 0, area, density, 0, 0, useCS, pixelCallback, NULL, startLine, endLine, priv);
}

int ScanImageUnary(void *image, Area2D area, int density, int useCS, PixelUnaryCallback pixelCallback,
                   LineCallback startLine, LineCallback endLine, void *priv) {
  return scan(image, NULL, -1, 0, area, density, 0, 0, useCS, pixelCallback, NULL, startLine, endLine, priv);
}

int ScanPlaneBinary(void *image1, void *image2, int plane1, int plane2, Area2D area, int density, int dx, int dy,
                    int useCS, PixelBinaryCallback pixelCallback, LineCallback startLine, LineCallback endLine, void *priv) {
  if (plane1 < 0 || plane2 < 0) return CvStubSetError(E_INVALIDPLANE, "planes %d, %d", plane1, plane2);
  if (!pixelCallback) return CvStubSetError(E_PARAMETER, "no pixel callback");
  return scan(image1, image2, plane1, plane2, area, density, dx, dy, useCS, NULL, pixelCallback, startLine, endLine, priv);
}

int ScanImageBinary(void *image1, void *image2, Area2D area, int density, int dx, int dy, int useCS,
                    PixelBinaryCallback pixelCallback, LineCallback startLine, LineCallback endLine, void *priv) {
  if (!pixelCallback) return CvStubSetError(E_PARAMETER, "no pixel callback");
  return scan(image1, image2, -1, -1, area, density, dx, dy, useCS, NULL, pixelCallback, startLine, endLine, priv);
}

/* ---- copies between images ---- */

/* copies the rectangle (corners included) of the planes to (tx, ty); pixels outside either image
 * are left out */
static void copyRect(const CvImage *s, const CvPlane *sp, const CvImage *d, const CvPlane *dp, int left, int top,
                     int right, int bottom, int tx, int ty) {
  for (int y = top > 0 ? top : 0; y <= bottom && y < s->height; y++)
    for (int x = left > 0 ? left : 0; x <= right && x < s->width; x++)
      if (inside(d, tx + x - left, ty + y - top)) copyPix(dp, tx + x - left, ty + y - top, sp, x, y);
}

int CopyImageRect(void *source, void *target, int sourcePlane, int targetPlane, int left, int top, int right,
                  int bottom, int tx, int ty) {
  CvPlane *sp = asPlane(source, sourcePlane), *dp = sp ? asPlane(target, targetPlane) : NULL;
  if (!dp) return 0;
  copyRect(source, sp, target, dp, left, top, right, bottom, tx, ty);
  return 1;
}

int CopyImageRectPlanes(void *source, void *target, int left, int top, int right, int bottom, int tx, int ty) {
  CvImage *s = asImage(source), *d = s ? asImage(target) : NULL;
  if (!d) return 0;
  if (s->nplanes != d->nplanes)
    return CvStubSetError(E_INVALIDPLANE, "%d planes cannot be copied to %d", s->nplanes, d->nplanes), 0;
  for (int i = 0; i < s->nplanes; i++) copyRect(s, &s->planes[i], d, &d->planes[i], left, top, right, bottom, tx, ty);
  return 1;
}

typedef struct { CvImage *d; CvPlane *dp; int dx, dy; } CopyCtx;

static int copyVisit(void *ctx, uint8_t *p, int x, int y, int dt) {
  CopyCtx *c = ctx;
  if (inside(c->d, x + c->dx, y + c->dy)) writePixel(pix(c->dp, x + c->dx, y + c->dy), c->dp->dt, readPixel(p, dt));
  return 1;
}

/* the pixels of the area, its bounding box's top left corner at (tx, ty) */
int CopyImageArea(void *source, void *target, int sourcePlane, int targetPlane, Area2D area, int tx, int ty) {
  CvPlane *dp = asPlane(target, targetPlane);
  double b[4];
  areaBounds(area, b);
  CopyCtx c = {target, dp, tx - (int)ceil(b[0] - 1e-9), ty - (int)ceil(b[1] - 1e-9)};
  return dp && scanArea(source, sourcePlane, area, 1000, copyVisit, &c, NULL, NULL, NULL) >= 0;
}

/* a view of the area's bounding rectangle (cut to the image), sharing the image's memory; its
 * coordinate system keeps naming the same points */
int CreateSubImage(void *image, Area2D area, void **out) {
  CvImage *src = asImage(image);
  double b[4];
  if (!out || !src) return 0;
  *out = NULL;
  areaBounds(area, b);
  int x0 = (int)fmax(0, ceil(b[0] - 1e-9)), x1 = (int)fmin(src->width - 1, floor(b[2] + 1e-9));
  int y0 = (int)fmax(0, ceil(b[1] - 1e-9)), y1 = (int)fmin(src->height - 1, floor(b[3] + 1e-9));
  if (x0 > x1 || y0 > y1) return CvStubSetError(E_PARAMETER, "the area lies outside the image"), 0;
  int xs[x1 - x0 + 1], ys[y1 - y0 + 1];
  for (int k = 0; k <= x1 - x0; k++) xs[k] = x0 + k;
  for (int k = 0; k <= y1 - y0; k++) ys[k] = y0 + k;
  CvImage *img = mapView(src, x1 - x0 + 1, y1 - y0 + 1, xs, 0, ys, 0);
  if (img) img->cs = src->cs, img->cs.ox -= x0, img->cs.oy -= y0;
  *out = img;
  return img != NULL;
}

/* ---- resampled images ---- */

/* the plane's value at (x, y), interpolated between the four pixels around it; 0 outside */
static double sample(const CvImage *img, const CvPlane *pl, double x, double y) {
  const double eps = 1e-9;
  if (!(x > -eps && y > -eps && x < img->width - 1 + eps && y < img->height - 1 + eps)) return 0;
  int x0 = (int)fmax(x, 0), y0 = (int)fmax(y, 0);
  x0 = x0 < img->width - 1 ? x0 : img->width - 1, y0 = y0 < img->height - 1 ? y0 : img->height - 1;
  int x1 = x0 + 1 < img->width ? x0 + 1 : x0, y1 = y0 + 1 < img->height ? y0 + 1 : y0;
  double fx = fmin(fmax(x - x0, 0), 1), fy = fmin(fmax(y - y0, 0), 1);
  return (1 - fy) * ((1 - fx) * rd(pl, x0, y0) + fx * rd(pl, x1, y0)) + fy * ((1 - fx) * rd(pl, x0, y1) + fx * rd(pl, x1, y1));
}

typedef void (*PointMap)(void *ctx, double u, double v, double *x, double *y);

/* a width x height image like src whose pixel (u, v) is src sampled at map(u, v) */
static CvImage *resample(CvImage *src, int width, int height, PointMap map, void *ctx) {
  CvImage *img = newLike(src, width, height);
  if (!img) return NULL;
  img->cs = identityMap;
  for (int v = 0; v < height; v++)
    for (int u = 0; u < width; u++) {
      double x, y;
      map(ctx, u, v, &x, &y);
      for (int i = 0; i < img->nplanes; i++) wr(&img->planes[i], u, v, sample(src, &src->planes[i], x, y));
    }
  return img;
}

static void affinePoint(void *ctx, double u, double v, double *x, double *y) { cmApply(ctx, u, v, x, y); }

/* the frame of an area: a width x height grid of unit steps from P0 along P1 - P0 and P2 - P0 */
static CoordMap areaFrame(Area2D a, int *width, int *height) {
  double ux = a.x1 - a.x0, uy = a.y1 - a.y0, vx = a.x2 - a.x0, vy = a.y2 - a.y0;
  double lu = hypot(ux, uy), lv = hypot(vx, vy);
  *width = (int)floor(lu + 0.5) + 1, *height = (int)floor(lv + 0.5) + 1;
  return (CoordMap){a.x0, a.y0, {lu ? ux / lu : 1, lv ? vx / lv : 0, lu ? uy / lu : 0, lv ? vy / lv : 1}};
}

/* the area cut out and straightened (P0 -> P1 along x), copied; its coordinate system keeps naming
 * the same points */
int CreateAreaSubImage(void *image, Area2D area, void **out) {
  CvImage *src = asImage(image);
  int w, h;
  CoordMap frame = areaFrame(area, &w, &h), back;
  if (!out || !src) return 0;
  *out = NULL;
  if (!cmInvert(frame, &back)) return 0;
  CvImage *img = resample(src, w, h, affinePoint, &frame);
  if (img) img->cs = cmCompose(back, src->cs);
  *out = img;
  return img != NULL;
}

/* the image moved by m (a pixel p of the source lands at m(p)), seen through the area */
static int affineImage(void *image, const CoordMap *m, const Area2D *area, void **out) {
  CvImage *src = asImage(image);
  CoordMap inv;
  if (!out || !src || !m) return 0;
  *out = NULL;
  if (!cmInvert(*m, &inv)) return 0;
  int w, h;
  CoordMap look = cmCompose(inv, areaFrame(area ? *area : rectArea(0, 0, src->width - 1, src->height - 1), &w, &h));
  *out = resample(src, w, h, affinePoint, &look);
  return *out != NULL;
}

int CreateAffineTransformedImage(void *image, const CoordMap *m, void **out) { return affineImage(image, m, NULL, out); }

int CreateAreaAffineTransformedImage(void *image, const CoordMap *m, const Area2D *area, void **out) {
  return area ? affineImage(image, m, area, out) : (CvStubSetError(E_PARAMETER, "no area"), 0);
}

/* the whole image multiplied by m, in an image just large enough; with follow the coordinate
 * system moves along (it keeps naming the same points) */
static int matrixImage(void *image, Matrix2D m, int follow, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  *out = NULL;
  CoordMap to = {0, 0, m}, from;
  Area2D corners;
  double b[4];
  MatrixTransformArea(rectArea(0, 0, src->width - 1, src->height - 1), m, &corners);
  areaBounds(corners, b);
  to.ox = -b[0], to.oy = -b[1];
  if (!cmInvert(to, &from)) return 0;
  CvImage *img = resample(src, (int)floor(b[2] - b[0] + 0.5) + 1, (int)floor(b[3] - b[1] + 0.5) + 1, affinePoint, &from);
  if (img && follow) img->cs = cmCompose(to, src->cs);
  *out = img;
  return img != NULL;
}

int CreateMatrixTransformedImage(void *image, Matrix2D m, void **out) { return matrixImage(image, m, 0, out); }

int CreateMatrixTransformedImageEx(void *image, Matrix2D m, void **out) { return matrixImage(image, m, 1, out); }

typedef struct { NonlinearCallback cb; void *priv; } NonlinearCtx;

static void nonlinearPoint(void *ctx, double u, double v, double *x, double *y) {
  NonlinearCtx *c = ctx;
  *x = u, *y = v;
  c->cb(c->priv, x, y);
}

/* pixel (u, v) of the result is the source at the point the callback makes of (u, v) */
int CreateTransformedImage(void *image, int width, int height, NonlinearCallback cb, void *priv, void **out) {
  CvImage *src = asImage(image);
  NonlinearCtx c = {cb, priv};
  if (!out || !src) return 0;
  *out = cb ? resample(src, width, height, nonlinearPoint, &c) : (CvStubSetError(E_PARAMETER, "no callback"), NULL);
  return *out != NULL;
}

/* polar images: column u is the angle a0 + u * total / width (degrees, clockwise on screen), line v
 * the radius rMin + v around (cx, cy) */
typedef struct { double cx, cy, a0, step, rMin; } PolarCtx;

static void polarPoint(void *ctx, double u, double v, double *x, double *y) {
  PolarCtx *c = ctx;
  double a = (c->a0 + u * c->step) * DEG, r = c->rMin + v;
  *x = c->cx + r * cos(a), *y = c->cy + r * sin(a);
}

int CreatePolarImageEx(void *image, double cx, double cy, double a0, double total, double rMin, double rMax, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  *out = NULL;
  if (rMin < 0 || rMax < rMin || total <= 0)
    return CvStubSetError(E_PARAMETER, "invalid polar ring r %g..%g over %g degrees", rMin, rMax, total), 0;
  int w = (int)fmax(1, floor(2 * M_PI * rMax * total / 360 + 0.5)), h = (int)floor(rMax - rMin) + 1;
  PolarCtx c = {cx, cy, a0, total / w, rMin};
  *out = resample(src, w, h, polarPoint, &c);
  return *out != NULL;
}

int CreatePolarImage(void *image, double cx, double cy, double a0, double rMin, double rMax, void **out) {
  return CreatePolarImageEx(image, cx, cy, a0, 360, rMin, rMax, out);
}

/* back from a full-circle polar image: every pixel of dst within its ring around (cx, cy) */
static void unpolar(const CvImage *src, CvImage *dst, double cx, double cy, double a0, double rMin) {
  int n = src->nplanes < dst->nplanes ? src->nplanes : dst->nplanes;
  for (int y = 0; y < dst->height; y++)
    for (int x = 0; x < dst->width; x++) {
      double r = hypot(x - cx, y - cy) - rMin, a = fmod(atan2(y - cy, x - cx) / DEG - a0, 360);
      if (r < 0 || r > src->height - 1) continue;
      for (int i = 0; i < n; i++)
        wr(&dst->planes[i], x, y, sample(src, &src->planes[i], (a < 0 ? a + 360 : a) * src->width / 360, r));
    }
}

int InversePolarTransform(void *polar, double cx, double cy, double a0, double rMin, void *target) {
  CvImage *src = asImage(polar), *dst = src ? asImage(target) : NULL;
  if (dst) unpolar(src, dst, cx, cy, a0, rMin);
  return dst != NULL;
}

/* into a new square image just holding the outer circle */
int CreateInversePolarImage(void *polar, double a0, double rMin, void **out) {
  CvImage *src = asImage(polar);
  if (!out || !src) return 0;
  double rMax = rMin + src->height - 1;
  int size = 2 * (int)ceil(rMax) + 1;
  CvImage *img = newLike(src, size, size);
  if (img) unpolar(src, img, (size - 1) / 2.0, (size - 1) / 2.0, a0, rMin);
  *out = img;
  return img != NULL;
}

/* ---- pixel by pixel: colour transforms, white balance, normalisation, statistics over planes ---- */

/* target plane k = |sum_i c[k * (n + 1) + i] * plane i + c[k * (n + 1) + n]| (| | with reflect,
 * else the value as it is, clamped by the data type of plane 0) */
static CvImage *colorTransform(CvImage *src, int targetPlanes, int reflect, const double *c) {
  int n = src->nplanes;
  if (!c || targetPlanes < 1) return CvStubSetError(E_PARAMETER, "no coefficients or no target planes"), NULL;
  CvImage *img = newUniform(targetPlanes, src->width, src->height, src->planes[0].dt);
  if (!img) return NULL;
  img->cs = src->cs;
  for (int y = 0; y < src->height; y++)
    for (int x = 0; x < src->width; x++)
      for (int k = 0; k < targetPlanes; k++) {
        const double *row = c + k * (n + 1);
        double v = row[n];
        for (int i = 0; i < n; i++) v += row[i] * rd(&src->planes[i], x, y);
        wr(&img->planes[k], x, y, reflect ? fabs(v) : v);
      }
  return img;
}

int CreateColorTransform(void *image, int targetPlanes, int reflect, const double *coefficients, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  *out = colorTransform(src, targetPlanes, reflect, coefficients);
  return *out != NULL;
}

int CreateLinearCombinationImage(void *image, int reflect, const double *coefficients, void **out) {
  return CreateColorTransform(image, 1, reflect, coefficients, out);
}

/* from red, green, blue (planes 0..2): intensity (R + G + B) / 3 and the opponent colours
 * (R - G) / 2 and (R + G - 2B) / 4, these two around the middle of an unsigned type */
int CreateColorFeatureImage(void *image, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  *out = NULL;
  if (src->nplanes < 3) return CvStubSetError(E_INVALIDPLANE, "colour features need 3 planes, not %d", src->nplanes), 0;
  int n = src->nplanes, dt = src->planes[0].dt;
  double mid = dt & (CVDT_FLOAT | CVDT_SIGNED) ? 0 : ldexp(1, BitsPerPixel(dt) - 1), c[3 * (n + 1)];
  memset(c, 0, sizeof c);
  double rows[3][4] = {{1 / 3.0, 1 / 3.0, 1 / 3.0, 0}, {0.5, -0.5, 0, mid}, {0.25, 0.25, -0.5, mid}};
  for (int k = 0; k < 3; k++) {
    for (int i = 0; i < 3; i++) c[k * (n + 1) + i] = rows[k][i];
    c[k * (n + 1) + n] = rows[k][3];
  }
  *out = colorTransform(src, 3, 0, c);
  return *out != NULL;
}

/* planes 0..2 (red, green, blue) multiplied by their gains, in place */
int ApplyWhiteBalance(void *image, double gainRed, double gainGreen, double gainBlue) {
  CvImage *img = asImage(image);
  double gains[3] = {gainRed, gainGreen, gainBlue};
  if (!img) return 0;
  if (img->nplanes < 3) return CvStubSetError(E_INVALIDPLANE, "white balance needs 3 planes, not %d", img->nplanes), 0;
  for (int i = 0; i < 3; i++)
    for (int y = 0; y < img->height; y++)
      for (int x = 0; x < img->width; x++) wr(&img->planes[i], x, y, rd(&img->planes[i], x, y) * gains[i]);
  return 1;
}

static int sumVisit(void *ctx, uint8_t *p, int x, int y, int dt) {
  *(double *)ctx += readPixel(p, dt);
  return 1;
}

/* gains that make the means of red and blue in the area equal to green's (grey world) */
int CalculateWhiteBalance(void *image, Area2D area, double *gainRed, double *gainGreen, double *gainBlue) {
  double sums[3] = {0};
  int count = 0;
  for (int i = 0; i < 3; i++)
    if ((count = scanArea(image, i, area, 1000, sumVisit, &sums[i], NULL, NULL, NULL)) < 0) return 0;
  if (!gainRed || !gainGreen || !gainBlue || count == 0 || sums[0] <= 0 || sums[2] <= 0)
    return CvStubSetError(E_PARAMETER, "the area holds no red or no blue"), 0;
  *gainRed = sums[1] / sums[0], *gainGreen = 1, *gainBlue = sums[1] / sums[2];
  return 1;
}

/* minimum, maximum, mean and variance of the planes first..last together */
static void planeStats(const CvImage *img, int first, int last, double *s) {
  double n = 0, sum = 0, sq = 0;
  s[0] = INFINITY, s[1] = -INFINITY;
  for (int i = first; i <= last; i++)
    for (int y = 0; y < img->height; y++)
      for (int x = 0; x < img->width; x++) {
        double v = rd(&img->planes[i], x, y);
        s[0] = fmin(s[0], v), s[1] = fmax(s[1], v), sum += v, sq += v * v, n++;
      }
  s[2] = sum / n, s[3] = fmax(sq / n - s[2] * s[2], 0);
}

/* each plane on its own: mode 0 to mean a and variance b, mode 1 to minimum a and maximum b */
int CreateNormalizedImage(void *image, int mode, double a, double b, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  *out = NULL;
  if (mode != 0 && mode != 1) return CvStubSetError(E_PARAMETER, "unknown normalisation mode %d", mode), 0;
  CvImage *img = newLike(src, src->width, src->height);
  for (int i = 0; img && i < src->nplanes; i++) {
    double s[4];
    planeStats(src, i, i, s);
    double scale = mode == 0 ? (s[3] > 0 ? sqrt(b / s[3]) : 0) : (s[1] > s[0] ? (b - a) / (s[1] - s[0]) : 0);
    for (int y = 0; y < src->height; y++)
      for (int x = 0; x < src->width; x++)
        wr(&img->planes[i], x, y, a + (rd(&src->planes[i], x, y) - s[mode == 0 ? 2 : 0]) * scale);
  }
  *out = img;
  return img != NULL;
}

/* minimum .. maximum of each plane (collective: of all planes) stretched to 0..255 */
int MapTo8Bit(void *image, int collective, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  CvImage *img = newUniform(src->nplanes, src->width, src->height, 8);
  if (img) img->colorModel = src->colorModel, img->cs = src->cs;
  for (int i = 0; img && i < src->nplanes; i++) {
    double s[4];
    planeStats(src, collective ? 0 : i, collective ? src->nplanes - 1 : i, s);
    for (int y = 0; y < src->height; y++)
      for (int x = 0; x < src->width; x++)
        wr(&img->planes[i], x, y, s[1] > s[0] ? (rd(&src->planes[i], x, y) - s[0]) * 255 / (s[1] - s[0]) : 0);
  }
  *out = img;
  return img != NULL;
}

/* per pixel over the planes: two one-plane images (minimum and maximum, or mean and variance) */
static int overPlanes(void *image, int meanVariance, void **first, void **second) {
  CvImage *src = asImage(image);
  if (!first || !second || !src) return 0;
  int dt = meanVariance ? 32 | CVDT_FLOAT : src->planes[0].dt;
  CvImage *a = newUniform(1, src->width, src->height, dt), *b = a ? newUniform(1, src->width, src->height, dt) : NULL;
  for (int y = 0; b && y < src->height; y++)
    for (int x = 0; x < src->width; x++) {
      double lo = INFINITY, hi = -INFINITY, sum = 0, sq = 0, n = src->nplanes;
      for (int i = 0; i < src->nplanes; i++) {
        double v = rd(&src->planes[i], x, y);
        lo = fmin(lo, v), hi = fmax(hi, v), sum += v, sq += v * v;
      }
      wr(&a->planes[0], x, y, meanVariance ? sum / n : lo);
      wr(&b->planes[0], x, y, meanVariance ? fmax(sq / n - sum * sum / (n * n), 0) : hi);
    }
  if (!b) ReleaseImage(a), a = NULL;
  *first = a, *second = b;
  return b != NULL;
}

int CreateMinMaxImage(void *image, void **imageMin, void **imageMax) { return overPlanes(image, 0, imageMin, imageMax); }

int CreateMeanVarianceImage(void *image, void **imageMean, void **imageVariance) {
  return overPlanes(image, 1, imageMean, imageVariance);
}

/* gain * (in - dark) / (flat - dark), dark 0 without a dark image, 0 where flat is not above dark;
 * flat and dark planes beyond their last are their last */
int CreateFlatfieldCorrectedImage(void *image, void *flatImage, void *darkImage, double gain, void **out) {
  CvImage *src = asImage(image), *flat = src ? asImage(flatImage) : NULL, *dark = darkImage ? asImage(darkImage) : NULL;
  if (!out || !flat || (darkImage && !dark)) return 0;
  *out = NULL;
  if (flat->width != src->width || flat->height != src->height ||
      (dark && (dark->width != src->width || dark->height != src->height)))
    return CvStubSetError(E_PARAMETER, "flat and dark images must be of the image's size"), 0;
  CvImage *img = newLike(src, src->width, src->height);
  for (int i = 0; img && i < src->nplanes; i++) {
    CvPlane *f = &flat->planes[i < flat->nplanes ? i : flat->nplanes - 1];
    CvPlane *d = dark ? &dark->planes[i < dark->nplanes ? i : dark->nplanes - 1] : NULL;
    for (int y = 0; y < src->height; y++)
      for (int x = 0; x < src->width; x++) {
        double off = d ? rd(d, x, y) : 0, range = rd(f, x, y) - off;
        wr(&img->planes[i], x, y, range > 0 ? gain * (rd(&src->planes[i], x, y) - off) / range : 0);
      }
  }
  *out = img;
  return img != NULL;
}

/* ---- histogram ---- */

static int histVisit(void *ctx, uint8_t *p, int x, int y, int dt) {
  int bits = BitsPerPixel(dt);
  uint64_t v = (uint64_t)readPixel(p, dt);
  ((int *)ctx)[bits > 8 ? v >> (bits - 8) : v]++;
  return 1;
}

/* the pixels of the area counted per grey value; unsigned types above 8 bit by their top 8 bits */
int ImageHistogram(void *image, int plane, int density, Area2D area, int *histogram) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl || !histogram) return 0;
  if (pl->dt & (CVDT_FLOAT | CVDT_SIGNED)) return CvStubSetError(E_DATATYPE, "no histogram of data type %d", pl->dt), 0;
  memset(histogram, 0, 256 * sizeof(int));
  return scanArea(image, plane, area, density, histVisit, histogram, NULL, NULL, NULL) >= 0;
}

/* ---- drawing into images: modes set, AND, OR (integer types); anti-aliasing is not done ---- */

typedef struct { CvImage *img; CvPlane *pl; int mode; double v; } Pen;

/* 0 or an error code */
static int penFor(void *image, int plane, double value, int mode, Pen *pen) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl) return lastCode;
  if (mode < DM_SET || mode > DM_OR) return CvStubSetError(E_PARAMETER, "unknown draw mode %d", mode);
  if (mode != DM_SET && (pl->dt & CVDT_FLOAT)) return CvStubSetError(E_DATATYPE, "no bitwise drawing into floats");
  *pen = (Pen){image, pl, mode, value};
  return 0;
}

static void plot(const Pen *pen, int x, int y) {
  if (!inside(pen->img, x, y)) return;
  int64_t a = pen->mode == DM_SET ? 0 : (int64_t)rd(pen->pl, x, y), b = (int64_t)floor(pen->v + 0.5);
  wr(pen->pl, x, y, pen->mode == DM_SET ? pen->v : (double)(pen->mode == DM_AND ? a & b : a | b));
}

/* a thickness x thickness square at every point of the line (Bresenham) */
static void line(const Pen *pen, int x0, int y0, int x1, int y1, int thickness) {
  int dx = abs(x1 - x0), dy = -abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, err = dx + dy, lo = (thickness - 1) / 2;
  for (;;) {
    for (int j = -lo; j < thickness - lo; j++)
      for (int i = -lo; i < thickness - lo; i++) plot(pen, x0 + i, y0 + j);
    if (x0 == x1 && y0 == y1) break;
    int e2 = 2 * err;
    if (e2 >= dy) err += dy, x0 += sx;
    if (e2 <= dx) err += dx, y0 += sy;
  }
}

int DrawLineInImage(void *image, int plane, int x0, int y0, int x1, int y1, double intensity, int thickness, int mode, int aa) {
  Pen pen = {0};
  int r = penFor(image, plane, intensity, mode, &pen);
  if (r) return r;
  if (thickness < 1) return CvStubSetError(E_PARAMETER, "thickness %d", thickness);
  line(&pen, x0, y0, x1, y1, thickness);
  return 0;
}

/* an ellipse with axes a, b turned by rotation degrees: filled, or its outline thickness wide
 * (pixels whose distance from the curve f(u, v) = (u/a)^2 + (v/b)^2 - 1 = 0, taken as
 * f / |grad f|, is within thickness / 2); thickness 0 fills */
static int ellipse(void *image, int plane, int cx, int cy, double a, double b, double rotation, double intensity,
                   int thickness, int mode) {
  Pen pen = {0};
  int r = penFor(image, plane, intensity, mode, &pen);
  if (r) return r;
  if (a < 0 || b < 0 || thickness < 0) return CvStubSetError(E_PARAMETER, "axes %g, %g, thickness %d", a, b, thickness);
  double c = cos(rotation * DEG), s = sin(rotation * DEG), half = thickness / 2.0, reach = fmax(a, b) + half + 1;
  a = fmax(a, 0.5), b = fmax(b, 0.5); /* a zero axis draws a line */
  for (int y = (int)floor(cy - reach); y <= cy + reach; y++)
    for (int x = (int)floor(cx - reach); x <= cx + reach; x++) {
      double u = (x - cx) * c + (y - cy) * s, v = -(x - cx) * s + (y - cy) * c, f = (u * u) / (a * a) + (v * v) / (b * b) - 1;
      double dist = f / fmax(2 * hypot(u / (a * a), v / (b * b)), 1e-12);
      if (thickness == 0 ? f <= 1e-9 : dist >= -half && dist < half) plot(&pen, x, y);
    }
  return 0;
}

int DrawCircleInImage(void *image, int plane, int cx, int cy, int radius, double intensity, int thickness, int mode, int aa) {
  return thickness < 1 ? CvStubSetError(E_PARAMETER, "thickness %d", thickness)
                       : ellipse(image, plane, cx, cy, radius, radius, 0, intensity, thickness, mode);
}

int FillCircleInImage(void *image, int plane, int cx, int cy, int radius, double intensity, int mode, int aa) {
  return ellipse(image, plane, cx, cy, radius, radius, 0, intensity, 0, mode);
}

int DrawEllipseInImage(void *image, int plane, int cx, int cy, int axisA, int axisB, double rotation, double intensity,
                       int thickness, int mode, int aa) {
  return thickness < 1 ? CvStubSetError(E_PARAMETER, "thickness %d", thickness)
                       : ellipse(image, plane, cx, cy, axisA, axisB, rotation, intensity, thickness, mode);
}

int FillEllipseInImage(void *image, int plane, int cx, int cy, int axisA, int axisB, double rotation, double intensity,
                       int mode, int aa) {
  return ellipse(image, plane, cx, cy, axisA, axisB, rotation, intensity, 0, mode);
}

/* the four edges P0-P1, P1-P3, P3-P2, P2-P0 */
int DrawAreaInImage(void *image, int plane, Area2D a, double intensity, int thickness, int mode, int aa) {
  Pen pen = {0};
  int r = penFor(image, plane, intensity, mode, &pen);
  if (r) return r;
  if (thickness < 1) return CvStubSetError(E_PARAMETER, "thickness %d", thickness);
  double xs[5] = {a.x0, a.x1, a.x1 + a.x2 - a.x0, a.x2, a.x0}, ys[5] = {a.y0, a.y1, a.y1 + a.y2 - a.y0, a.y2, a.y0};
  for (int i = 0; i < 4; i++)
    line(&pen, (int)floor(xs[i] + 0.5), (int)floor(ys[i] + 0.5), (int)floor(xs[i + 1] + 0.5), (int)floor(ys[i + 1] + 0.5), thickness);
  return 0;
}

static int plotVisit(void *ctx, uint8_t *p, int x, int y, int dt) {
  plot(ctx, x, y);
  return 1;
}

int FillAreaInImage(void *image, int plane, Area2D a, double intensity, int mode, int aa) {
  Pen pen = {0};
  int r = penFor(image, plane, intensity, mode, &pen);
  return r ? r : scanArea(image, plane, a, 1000, plotVisit, &pen, NULL, NULL, NULL) < 0 ? lastCode : 0;
}

/* the 4-connected region around the seed whose values lie in lo..hi, drawn with the pen */
static int flood(const Pen *pen, int x, int y, double lo, double hi) {
  CvImage *img = pen->img;
  int w = img->width, n = w * img->height, top = 0;
  uint8_t *in = calloc(n, 1);
  int *stack = malloc(n * sizeof(int));
  if (!in || !stack) {
    free(in), free(stack);
    return CvStubSetError(E_MEMORY, "out of memory");
  }
  in[y * w + x] = 1, stack[top++] = y * w + x;
  while (top > 0) { /* mark the region first: the new value may itself lie in lo..hi */
    int k = stack[--top], px = k % w, py = k / w, nx[4] = {px - 1, px + 1, px, px}, ny[4] = {py, py, py - 1, py + 1};
    for (int i = 0; i < 4; i++)
      if (inside(img, nx[i], ny[i]) && !in[ny[i] * w + nx[i]]) {
        double v = rd(pen->pl, nx[i], ny[i]);
        if (v >= lo && v <= hi) in[ny[i] * w + nx[i]] = 1, stack[top++] = ny[i] * w + nx[i];
      }
  }
  for (int k = 0; k < n; k++)
    if (in[k]) plot(pen, k % w, k / w);
  free(in), free(stack);
  return 0;
}

/* the pixels within maxDelta of the seed's value set to intensity */
int FloodFillMono(void *image, int plane, int x, int y, double intensity, double maxDelta) {
  Pen pen = {0};
  int r = penFor(image, plane, intensity, DM_SET, &pen);
  if (r) return r;
  if (!inside(pen.img, x, y)) return CvStubSetError(E_PARAMETER, "seed (%d, %d) outside the image", x, y);
  double seed = rd(pen.pl, x, y);
  return flood(&pen, x, y, seed - fabs(maxDelta), seed + fabs(maxDelta));
}

/* the pixels of the seed's value combined with val by the draw mode */
int FloodFillBitwise(void *image, int plane, int x, int y, int mode, int val) {
  Pen pen = {0};
  int r = penFor(image, plane, val, mode, &pen);
  if (r) return r;
  if (!inside(pen.img, x, y)) return CvStubSetError(E_PARAMETER, "seed (%d, %d) outside the image", x, y);
  double seed = rd(pen.pl, x, y);
  return flood(&pen, x, y, seed, seed);
}

/* ---- pixel lists: entries of dim values each, x and y first ---- */

typedef struct {
  CvObject obj;
  int dim, count, cap;
  double *data;
} PixelList;

static void destroyList(CvObject *o) {
  free(((PixelList *)o)->data);
  free(o);
}

static PixelList *asList(void *h) {
  if (cvobj_is(h, CVOBJ_KIND_OTHER) && ((CvObject *)h)->destroy == destroyList) return h;
  CvStubSetError(E_WRONGOBJ, "handle %p is no pixel list", h);
  return NULL;
}

/* the list, if it has at least dim values per entry */
static PixelList *asListOf(void *h, int dim) {
  PixelList *l = asList(h);
  if (l && l->dim < dim) return CvStubSetError(E_PARAMETER, "the list has %d values per entry, not %d", l->dim, dim), NULL;
  return l;
}

static PixelList *newList(int dim) {
  if (dim < 1) return CvStubSetError(E_PARAMETER, "a pixel list of dimension %d", dim), NULL;
  PixelList *l = cvobj_alloc(sizeof(PixelList), CVOBJ_KIND_OTHER, destroyList);
  if (l) l->dim = dim;
  else CvStubSetError(E_MEMORY, "out of memory");
  return l;
}

static double *entry(PixelList *l, int i) {
  if (i >= 0 && i < l->count) return l->data + (size_t)i * l->dim;
  CvStubSetError(E_INDEX, "entry %d is not in 0..%d", i, l->count - 1);
  return NULL;
}

static int listAdd(PixelList *l, const double *v) {
  if (l->count == l->cap) {
    int cap = l->cap ? 2 * l->cap : 16;
    double *d = realloc(l->data, (size_t)cap * l->dim * sizeof(double));
    if (!d) return CvStubSetError(E_MEMORY, "out of memory"), 0;
    l->data = d, l->cap = cap;
  }
  memcpy(l->data + (size_t)l->count++ * l->dim, v, l->dim * sizeof(double));
  return 1;
}

void *CreatePixelList(int dimension) { return newList(dimension); }

int IsPixels(void *handle) { return cvobj_is(handle, CVOBJ_KIND_OTHER) && ((CvObject *)handle)->destroy == destroyList; }

int PixelListCount(void *list) { PixelList *l = asList(list); return l ? l->count : -1; }

int PixelListDimension(void *list) { PixelList *l = asList(list); return l ? l->dim : -1; }

int AddPixel(void *list, const double *data) {
  PixelList *l = asList(list);
  return l && data && listAdd(l, data);
}

static PixelList *listCopy(PixelList *src) {
  PixelList *l = newList(src->dim);
  for (int i = 0; l && i < src->count; i++)
    if (!listAdd(l, src->data + (size_t)i * src->dim)) cvobj_release(l), l = NULL;
  return l;
}

int CopyPixelList(void *source, void **target) {
  PixelList *src = asList(source);
  if (!target || !src) return 0;
  *target = listCopy(src);
  return *target != NULL;
}

/* a new list: a's entries, then b's */
void *ConcatenatePixelLists(void *listA, void *listB) {
  PixelList *a = asList(listA), *b = a ? asList(listB) : NULL, *l;
  if (!b) return NULL;
  if (a->dim != b->dim) return CvStubSetError(E_PARAMETER, "dimensions %d and %d differ", a->dim, b->dim), NULL;
  l = listCopy(a);
  for (int i = 0; l && i < b->count; i++)
    if (!listAdd(l, b->data + (size_t)i * b->dim)) cvobj_release(l), l = NULL;
  return l;
}

/* x, y and z (0 below dimension 3) of an entry, rounded */
int ListPixel(void *list, int index, int *x, int *y, int *z) {
  PixelList *l = asList(list);
  double *e = l ? entry(l, index) : NULL;
  if (!e || !x || !y || !z) return 0;
  *x = (int)floor(e[0] + 0.5), *y = l->dim > 1 ? (int)floor(e[1] + 0.5) : 0, *z = l->dim > 2 ? (int)floor(e[2] + 0.5) : 0;
  return 1;
}

int ListPixelEx(void *list, int index, double *data) {
  PixelList *l = asList(list);
  double *e = l ? entry(l, index) : NULL;
  if (e && data) memcpy(data, e, l->dim * sizeof(double));
  return e && data;
}

int ModifyListPixel(void *list, int index, const double *data) {
  PixelList *l = asList(list);
  double *e = l ? entry(l, index) : NULL;
  if (e && data) memcpy(e, data, l->dim * sizeof(double));
  return e && data;
}

int RemovePixel(void *list, int index) {
  PixelList *l = asList(list);
  double *e = l ? entry(l, index) : NULL;
  if (!e) return 0;
  memmove(e, e + l->dim, (size_t)(l->count - index - 1) * l->dim * sizeof(double));
  l->count--;
  return 1;
}

int RemoveAllPixels(void *list) {
  PixelList *l = asList(list);
  if (l) l->count = 0;
  return l != NULL;
}

/* keeps the first n entries */
int TruncatePixelList(void *list, int n) {
  PixelList *l = asList(list);
  if (!l) return 0;
  if (n < 0) return CvStubSetError(E_PARAMETER, "cannot keep %d entries", n), 0;
  if (n < l->count) l->count = n;
  return 1;
}

typedef struct { double key; int index; } SortKey;

static int byKey(const void *a, const void *b) {
  const SortKey *p = a, *q = b;
  return p->key < q->key ? -1 : p->key > q->key ? 1 : p->index - q->index;
}

/* the entries in ascending order of key(entry) (equal keys keep their order) */
static int sortList(PixelList *l, double (*key)(const double *e, const void *arg), const void *arg) {
  SortKey *keys = malloc((l->count ? l->count : 1) * sizeof(SortKey));
  double *data = malloc(((size_t)l->count * l->dim + 1) * sizeof(double));
  if (!keys || !data) {
    free(keys), free(data);
    return CvStubSetError(E_MEMORY, "out of memory"), 0;
  }
  for (int i = 0; i < l->count; i++) keys[i] = (SortKey){key(l->data + (size_t)i * l->dim, arg), i};
  qsort(keys, l->count, sizeof(SortKey), byKey);
  for (int i = 0; i < l->count; i++) memcpy(data + (size_t)i * l->dim, l->data + (size_t)keys[i].index * l->dim, l->dim * sizeof(double));
  free(l->data), free(keys);
  l->data = data, l->cap = l->count;
  return 1;
}

static double negProjection(const double *e, const void *arg) { /* arg: dim and the vector */
  const double *p = arg;
  double s = 0;
  for (int i = 0; i < (int)p[0]; i++) s += e[i] * p[i + 1];
  return -s;
}

static double distance2(const double *e, const void *arg) {
  const double *p = arg;
  return (e[0] - p[0]) * (e[0] - p[0]) + (e[1] - p[1]) * (e[1] - p[1]);
}

/* highest projection onto the vector first */
static int sortByProjection(PixelList *l, const double *vector) {
  double arg[l->dim + 1];
  arg[0] = l->dim;
  memcpy(arg + 1, vector, l->dim * sizeof(double));
  return sortList(l, negProjection, arg);
}

int SortPixelsEx(void *list, const double *projection) {
  PixelList *l = asList(list);
  return l && projection && sortByProjection(l, projection);
}

/* highest value (the third value) first */
int SortPixelsByValue(void *list) {
  PixelList *l = asListOf(list, 3);
  if (!l) return 0;
  double v[l->dim];
  memset(v, 0, sizeof v);
  v[2] = 1;
  return sortByProjection(l, v);
}

/* nearest to (x, y) first */
int SortPixelsByPosition(void *list, int x, int y) {
  PixelList *l = asListOf(list, 2);
  double at[2] = {x, y};
  return l && sortList(l, distance2, at);
}

/* keeps, best quality (projection) first, the entries at least `separation` away from every one
 * kept before */
int SeparatePixels(void *list, const double *qualityProjection, double separation) {
  PixelList *l = asListOf(list, 2);
  if (!l || !qualityProjection || !sortByProjection(l, qualityProjection)) return 0;
  int kept = 0;
  for (int i = 0; i < l->count; i++) {
    double *e = l->data + (size_t)i * l->dim;
    int far = 1;
    for (int j = 0; far && j < kept; j++) far = distance2(l->data + (size_t)j * l->dim, e) >= separation * separation;
    if (far) memmove(l->data + (size_t)kept++ * l->dim, e, l->dim * sizeof(double));
  }
  l->count = kept;
  return 1;
}

/* (x, y) of every entry mapped by c */
static int mapList(void *list, const CoordMap *c) {
  PixelList *l = asListOf(list, 2);
  for (int i = 0; l && i < l->count; i++) {
    double *e = l->data + (size_t)i * l->dim;
    cmApply(c, e[0], e[1], &e[0], &e[1]);
  }
  return l != NULL;
}

int TransformPixelListCoordinates(void *list, CoordMap c) { return mapList(list, &c); }

int TransformPixelListMatrix(void *list, Matrix2D m, double offsetX, double offsetY) {
  CoordMap c = {offsetX, offsetY, m};
  return mapList(list, &c);
}

/* ---- local maxima ---- */

/* the vertex of the parabola fitted (least squares) to f[-r..r], or of the Gaussian (a parabola
 * over the logarithms); 0 without a peak */
static double vertex(const double *f, int r, int gauss) {
  double sk2 = 0, sk4 = 0, skf = 0, sk2f = 0, sf = 0, n = 2 * r + 1;
  for (int k = -r; k <= r; k++) {
    double v = f[k + r];
    if (gauss && v <= 0) return 0;
    v = gauss ? log(v) : v;
    sk2 += k * k, sk4 += (double)k * k * k * k, skf += k * v, sk2f += k * k * v, sf += v;
  }
  double b = skf / sk2, a = (sk2f - sk2 * sf / n) / (sk4 - sk2 * sk2 / n);
  return a < 0 ? -b / (2 * a) : 0;
}

/* Pixels of the rectangle not below threshold and not below any other pixel of the rectangle within
 * `locality` (in x and y), strongest first (equals in scan order), leaving out those within
 * locality of a stronger one kept; entries x, y, value. mode 1, 2 (parabola) or 3 (Gaussian)
 * moves x and y to the peak fitted over radius pixels to both sides. */
static int findMaxima(void *image, int plane, int left, int top, int right, int bottom, int locality, double threshold,
                      int mode, int radius, void **out) {
  CvPlane *pl = asPlane(image, plane);
  CvImage *img = image;
  if (!out || !pl) return 0;
  *out = NULL;
  left = left > 0 ? left : 0, top = top > 0 ? top : 0;
  right = right < img->width - 1 ? right : img->width - 1, bottom = bottom < img->height - 1 ? bottom : img->height - 1;
  int w = right - left + 1, h = bottom - top + 1, n = 0, L = locality > 0 ? locality : 0, r = radius > 0 ? radius : 1;
  size_t size = w > 0 && h > 0 ? (size_t)w * h : 1;
  SortKey *peaks = malloc(size * sizeof(SortKey));
  uint8_t *taken = calloc(size, 1);
  PixelList *l = newList(3);
  for (int y = top; peaks && y <= bottom; y++) /* the peaks, key: minus value, index: scan order */
    for (int x = left; x <= right; x++) {
      double v = rd(pl, x, y);
      int peak = v >= threshold;
      for (int j = y - L; peak && j <= y + L; j++)
        for (int i = x - L; peak && i <= x + L; i++)
          if (i >= left && i <= right && j >= top && j <= bottom) peak = rd(pl, i, j) <= v;
      if (peak) peaks[n++] = (SortKey){-v, (y - top) * w + (x - left)};
    }
  if (peaks) qsort(peaks, n, sizeof(SortKey), byKey);
  for (int k = 0; peaks && taken && l && k < n; k++) {
    int x = left + peaks[k].index % w, y = top + peaks[k].index / w, alone = 1;
    for (int j = y - L; alone && j <= y + L; j++) /* no stronger peak kept within locality */
      for (int i = x - L; alone && i <= x + L; i++)
        alone = i < left || i > right || j < top || j > bottom || !taken[(j - top) * w + (i - left)];
    if (!alone) continue;
    taken[peaks[k].index] = 1;
    double e[3] = {x, y, -peaks[k].key};
    if (mode >= 1 && mode <= 3 && x - r >= 0 && y - r >= 0 && x + r < img->width && y + r < img->height) {
      double fx[2 * r + 1], fy[2 * r + 1];
      for (int d = -r; d <= r; d++) fx[d + r] = rd(pl, x + d, y), fy[d + r] = rd(pl, x, y + d);
      e[0] += vertex(fx, r, mode == 3), e[1] += vertex(fy, r, mode == 3);
    }
    if (!listAdd(l, e)) cvobj_release(l), l = NULL;
  }
  if (l && (!peaks || !taken)) cvobj_release(l), l = NULL, CvStubSetError(E_MEMORY, "out of memory");
  free(peaks), free(taken);
  *out = l;
  return l != NULL;
}

int FindMaxima(void *image, int plane, int left, int top, int right, int bottom, int locality, int threshold, void **out) {
  return findMaxima(image, plane, left, top, right, bottom, locality, threshold, 0, 0, out);
}

int FindMaximaEx(void *image, int plane, int left, int top, int right, int bottom, int locality, double threshold, void **out) {
  return findMaxima(image, plane, left, top, right, bottom, locality, threshold, 0, 0, out);
}

int FindSubPixelMaxima(void *image, int plane, int left, int top, int right, int bottom, int locality, double threshold,
                       int mode, int radius, void **out) {
  return findMaxima(image, plane, left, top, right, bottom, locality, threshold, mode, radius, out);
}

/* ---- overlays: the lowest bit of every pixel of an overlay image's planes ---- */

static int lowBit(const CvPlane *pl, int x, int y) { return (int)((int64_t)rd(pl, x, y) & 1); }

static void setLowBit(const CvPlane *pl, int x, int y, int bit) { wr(pl, x, y, (double)(((int64_t)rd(pl, x, y) & ~(int64_t)1) | bit)); }

/* a copy with the overlay flag set (empty overlay: lowest bits cleared) or cleared (pixels kept) */
static CvImage *overlayCopy(CvImage *src, int overlay) {
  for (int i = 0; overlay && i < src->nplanes; i++)
    if (src->planes[i].dt & CVDT_FLOAT) return CvStubSetError(E_DATATYPE, "no overlay in float planes"), NULL;
  CvImage *img = planeRange(src, 0, src->nplanes, 0, src->colorModel);
  for (int i = 0; img && i < img->nplanes; i++) {
    CvPlane *pl = &img->planes[i];
    pl->dt = overlay ? pl->dt | CVDT_OVERLAY : pl->dt & ~CVDT_OVERLAY;
    for (int y = 0; overlay && y < img->height; y++)
      for (int x = 0; x < img->width; x++) setLowBit(pl, x, y, 0);
  }
  return img;
}

int CreateOverlayImage(void *image, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  *out = overlayCopy(src, 1);
  return *out != NULL;
}

int CreateNonOverlayImage(void *image, void **out) {
  CvImage *src = asImage(image);
  if (!out || !src) return 0;
  *out = overlayCopy(src, 0);
  return *out != NULL;
}

/* the overlay (lowest bits) of source's planes into target's planes of the same size */
int CopyOverlay(void *source, void *target) {
  CvImage *s = asImage(source), *d = s ? asImage(target) : NULL;
  if (!d) return 0;
  if (s->width != d->width || s->height != d->height || !IsOverlayImage(s) || !IsOverlayImage(d))
    return CvStubSetError(E_PARAMETER, "the overlay needs two overlay images of one size"), 0;
  for (int i = 0; i < s->nplanes && i < d->nplanes; i++)
    for (int y = 0; y < s->height; y++)
      for (int x = 0; x < s->width; x++) setLowBit(&d->planes[i], x, y, lowBit(&s->planes[i], x, y));
  return 1;
}

/* an overlay image of the image whose overlay holds the list's pixels */
int CreateOverlayFromPixelList(void *list, void *image, void **out) {
  PixelList *l = asListOf(list, 2);
  CvImage *src = l ? asImage(image) : NULL;
  if (!out || !src) return 0;
  CvImage *img = overlayCopy(src, 1);
  for (int k = 0; img && k < l->count; k++) {
    double *e = l->data + (size_t)k * l->dim;
    int x = (int)floor(e[0] + 0.5), y = (int)floor(e[1] + 0.5);
    for (int i = 0; i < img->nplanes && inside(img, x, y); i++) setLowBit(&img->planes[i], x, y, 1);
  }
  *out = img;
  return img != NULL;
}

/* the overlay pixels (of plane 0) in the rectangle, line by line, as x, y and zeros */
int CreatePixelListFromOverlay(void *image, int dimension, int left, int top, int right, int bottom, void **out) {
  CvImage *img = asImage(image);
  if (!out || !img) return 0;
  *out = NULL;
  if (!IsOverlayImage(img)) return CvStubSetError(E_DATATYPE, "the image has no overlay"), 0;
  if (dimension < 2) return CvStubSetError(E_PARAMETER, "a pixel list of dimension %d holds no positions", dimension), 0;
  PixelList *l = newList(dimension);
  double e[dimension];
  memset(e, 0, sizeof e);
  for (int y = top > 0 ? top : 0; l && y <= bottom && y < img->height; y++)
    for (int x = left > 0 ? left : 0; l && x <= right && x < img->width; x++)
      if (lowBit(&img->planes[0], x, y) && (e[0] = x, e[1] = y, !listAdd(l, e))) cvobj_release(l), l = NULL;
  *out = l;
  return l != NULL;
}

/* ---- images in memory: the stand-in's own format, and raw pixels ---- */

/* "CvStubIm", width, height, planes, colour model (int32), a data type per plane (int32), the
 * coordinate system (6 doubles), then the planes one after the other, line by line */
static const char memMagic[8] = {'C', 'v', 'S', 't', 'u', 'b', 'I', 'm'};

static size_t rawSize(const CvImage *img) {
  size_t n = 0;
  for (int i = 0; i < img->nplanes; i++) n += (size_t)img->width * img->height * BytesPerPixel(img->planes[i].dt);
  return n;
}

static size_t headerSize(const CvImage *img) { return sizeof memMagic + 4 * (4 + img->nplanes) + sizeof(CoordMap); }

intptr_t ImageToMemorySize(void *image) { CvImage *img = asImage(image); return img ? (intptr_t)(headerSize(img) + rawSize(img)) : 0; }

intptr_t ImageToMemoryRawSize(void *image) { CvImage *img = asImage(image); return img ? (intptr_t)rawSize(img) : 0; }

/* the pixels: planar (plane after plane) or interleaved (all planes of a pixel together) */
static void putPixels(const CvImage *img, uint8_t *o, int interleaved) {
  for (int i = 0; !interleaved && i < img->nplanes; i++)
    for (int y = 0; y < img->height; y++)
      for (int x = 0, n = BytesPerPixel(img->planes[i].dt); x < img->width; x++, o += n) memcpy(o, pix(&img->planes[i], x, y), n);
  for (int y = 0; interleaved && y < img->height; y++)
    for (int x = 0; x < img->width; x++)
      for (int i = 0, n; i < img->nplanes; i++, o += n) memcpy(o, pix(&img->planes[i], x, y), n = BytesPerPixel(img->planes[i].dt));
}

int ImageToMemory(void *image, void *memory, intptr_t capacity) {
  CvImage *img = asImage(image);
  if (!img) return 0;
  if (!memory || capacity < ImageToMemorySize(image))
    return CvStubSetError(E_PARAMETER, "%ld bytes are too few for the image", (long)capacity), 0;
  int32_t head[4] = {img->width, img->height, img->nplanes, img->colorModel};
  uint8_t *o = memory;
  memcpy(o, memMagic, sizeof memMagic), o += sizeof memMagic;
  memcpy(o, head, sizeof head), o += sizeof head;
  for (int i = 0; i < img->nplanes; i++, o += 4) memcpy(o, &(int32_t){img->planes[i].dt}, 4);
  memcpy(o, &img->cs, sizeof img->cs), o += sizeof img->cs;
  putPixels(img, o, 0);
  return 1;
}

int ImageToMemoryRaw(void *image, void *memory, intptr_t capacity, int layout) {
  CvImage *img = asImage(image);
  if (!img) return 0;
  if (layout != 1 && layout != 2) return CvStubSetError(E_PARAMETER, "unknown raw layout %d", layout), 0;
  if (!memory || capacity < (intptr_t)rawSize(img))
    return CvStubSetError(E_PARAMETER, "%ld bytes are too few for the pixels", (long)capacity), 0;
  putPixels(img, memory, layout == 1);
  return 1;
}

static CvImage *readBmp(const char *name, const uint8_t *f, size_t size);

/* an image from ImageToMemory's format or a .bmp file in memory */
int MemoryToImage(const void *memory, intptr_t capacity, void **image) {
  const uint8_t *m = memory;
  int32_t head[4];
  if (!image) return 0;
  *image = NULL;
  if (m && capacity >= 2 && m[0] == 'B' && m[1] == 'M') return (*image = readBmp("memory", m, capacity)) != NULL;
  if (!m || capacity < (intptr_t)(sizeof memMagic + sizeof head) || memcmp(m, memMagic, sizeof memMagic))
    return CvStubSetError(E_NOTSUPPORTED, "the memory holds no image"), 0;
  memcpy(head, m + sizeof memMagic, sizeof head);
  int n = head[2] > 0 && head[2] <= 1024 ? head[2] : 0, dts[n ? n : 1];
  size_t at = sizeof memMagic + sizeof head + 4 * (size_t)n;
  if (n && (size_t)capacity >= at) memcpy(dts, m + sizeof memMagic + sizeof head, 4 * n);
  CvImage *img = n && (size_t)capacity >= at + sizeof(CoordMap) ? newImage(n, head[0], head[1], dts, head[3]) : NULL;
  if (img && (size_t)capacity < at + sizeof(CoordMap) + rawSize(img)) ReleaseImage(img), img = NULL;
  if (!img) return CvStubSetError(E_FILEIO, "the image in memory is damaged or cut short"), 0;
  memcpy(&img->cs, m + at, sizeof img->cs), at += sizeof img->cs;
  for (int i = 0; i < n; i++)
    for (int y = 0; y < img->height; y++)
      for (int x = 0, b = BytesPerPixel(dts[i]); x < img->width; x++, at += b) memcpy(pix(&img->planes[i], x, y), m + at, b);
  *image = img;
  return 1;
}

/* ---- licences: none is present, and no key is made ---- */

int UpdateLicenses(void) { return 0; } /* looked for, none found */

int UpdateLicensesDeep(void) { return 0; }

int GetLicenseCount(void) { return 0; }

int GetLicenseInfo(void) { return 0; } /* LI_NOLICENSE */

int GetSerialNumber(void) { return 0; }

int IsSerialNumberAvailable(int serialNumber) { return 0; }

int GetLicenseInfoEx(int index, int *serialNumber, int *isFoundation) {
  if (serialNumber) *serialNumber = 0;
  if (isFoundation) *isFoundation = 0;
  return CvStubSetError(E_INDEX, "no licence %d: none is present", index);
}

int GetMagicNumberCount(void) { return 0; }

int GetToolMagicNumberCount(const char *toolId) { return 0; }

int IsToolMagicNumberAvailable(const char *toolId, int ignoreSerial999) { return 0; }

int GetMagicNumber(intptr_t index, char *provider, intptr_t *providerSize, char *toolId, intptr_t *toolIdSize,
                   char *magic, intptr_t *magicSize, int *serialNumber) {
  if (serialNumber) *serialNumber = 0;
  return CvStubSetError(E_INDEX, "no magic number %ld: none is present", (long)index);
}

int GetToolMagicNumber(const char *toolId, intptr_t index, char *provider, intptr_t *providerSize, char *magic,
                       intptr_t *magicSize, int *serialNumber) {
  if (serialNumber) *serialNumber = 0;
  return CvStubSetError(E_INDEX, "no magic number %ld of tool '%s': none is present", (long)index, toolId ? toolId : "");
}

/* ---- clipboard: there is none here ---- */

int CopyImageClipboard(void *image, void *window) {
  return CvStubSetError(E_NOTSUPPORTED, "there is no clipboard"), 0;
}

int PasteClipboardImage(void *window, void **image) {
  if (image) *image = NULL;
  return CvStubSetError(E_NOTSUPPORTED, "there is no clipboard"), 0;
}

/* ---- drawing into a GDI+ graphics (libgdiplus) ---- */

/* Draws the source rectangle (corners included) scaled to width x height at (left, top). Each
 * channel is value * gain + offset, integer types above 8 bit first scaled down to 8 bit, clamped
 * to 0..255; a plane index outside the image gives 0. */
void ImageToDCEx(void *image, void *dc, int left, int top, int srcLeft, int srcTop, int srcRight, int srcBottom,
                 int width, int height, int red, int green, int blue, double gain, int offset, int mode) {
  (void)mode;
  CvImage *img = asImage(image);
  void *gdi = dlopen("libgdiplus.so.0", RTLD_NOW);
  int (*fromScan0)(int, int, int, int, void *, void **) = gdi ? dlsym(gdi, "GdipCreateBitmapFromScan0") : NULL;
  int (*draw)(void *, void *, int, int, int, int) = gdi ? dlsym(gdi, "GdipDrawImageRectI") : NULL;
  int (*dispose)(void *) = gdi ? dlsym(gdi, "GdipDisposeImage") : NULL;
  int (*releaseDC)(void *, void *) = gdi ? dlsym(gdi, "GdipReleaseDC") : NULL;
  int (*getDC)(void *, void **) = gdi ? dlsym(gdi, "GdipGetDC") : NULL;
  uint32_t *px = width > 0 && height > 0 ? calloc((size_t)width * height, 4) : NULL;
  if (!img || !dc || !fromScan0 || !draw || !dispose || !releaseDC || !getDC || !px) {
    CvStubSetError(E_PARAMETER, "cannot draw the image into %p", dc);
    free(px);
    return;
  }
  int planes[3] = {red, green, blue}, sw = srcRight - srcLeft + 1, sh = srcBottom - srcTop + 1;
  for (int ty = 0; ty < height; ty++)
    for (int tx = 0; tx < width; tx++) {
      int x = srcLeft + (int)((long long)tx * sw / width), y = srcTop + (int)((long long)ty * sh / height);
      uint32_t argb = 0xFF000000u;
      for (int c = 0; c < 3; c++) {
        if (planes[c] < 0 || planes[c] >= img->nplanes || x < 0 || y < 0 || x >= img->width || y >= img->height) continue;
        CvPlane *pl = &img->planes[planes[c]];
        double v = readPixel(pl->base + pl->vpat[x].x + pl->vpat[y].y, pl->dt);
        if (!(pl->dt & CVDT_FLOAT) && BitsPerPixel(pl->dt) > 8) v = ldexp(v, 8 - BitsPerPixel(pl->dt));
        v = v * gain + offset;
        argb |= (uint32_t)(v < 0 ? 0 : v > 255 ? 255 : floor(v + 0.5)) << (16 - 8 * c);
      }
      px[(size_t)ty * width + tx] = argb;
    }
  void *bmp = NULL, *hdc;
  if (fromScan0(width, height, width * 4, 0x00022009 /* PixelFormat32bppRGB */, px, &bmp) == 0) {
    releaseDC(dc, dc); /* the graphics is locked while its "DC" is out: unlock to draw, then lock again */
    draw(dc, bmp, left, top, width, height);
    getDC(dc, &hdc);
    dispose(bmp);
  }
  free(px);
}

void ImageToDC(void *image, void *dc, int left, int top, int srcLeft, int srcTop, int srcRight, int srcBottom,
               int width, int height, int red, int green, int blue, double gain, int offset) {
  ImageToDCEx(image, dc, left, top, srcLeft, srcTop, srcRight, srcBottom, width, height, red, green, blue, gain, offset, -1);
}

/* ---- .bmp files ---- */

static uint32_t rd32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t rd16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static void wr32(uint8_t *p, uint32_t v) { for (int i = 0; i < 4; i++) p[i] = (uint8_t)(v >> 8 * i); }
static void wr16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)v, p[1] = (uint8_t)(v >> 8); }

static CvImage *readBmp(const char *name, const uint8_t *f, size_t size) {
  if (size < 54 || f[0] != 'B' || f[1] != 'M') {
    CvStubSetError(E_NOTSUPPORTED, "'%s' is no supported image file (only .bmp is read)", name);
    return NULL;
  }
  uint32_t off = rd32(f + 10), hdr = rd32(f + 14), comp = rd32(f + 30), used = rd32(f + 46);
  int32_t w = (int32_t)rd32(f + 18), h = (int32_t)rd32(f + 22);
  int bits = rd16(f + 28), topDown = h < 0;
  h = topDown ? -h : h;
  if (hdr < 40 || w <= 0 || h <= 0 || comp != 0 || (bits != 8 && bits != 24 && bits != 32)) {
    CvStubSetError(E_NOTSUPPORTED, "'%s': only uncompressed 8, 24 and 32 bit bitmaps are read", name);
    return NULL;
  }
  size_t stride = ((size_t)w * bits + 31) / 32 * 4, ncolors = bits == 8 ? (used ? used : 256) : 0;
  const uint8_t *pal = f + 14 + hdr;
  if (ncolors > 256 || off > size || (size - off) / stride < (size_t)h || 14 + hdr + 4 * ncolors > size) {
    CvStubSetError(E_FILEIO, "'%s' is truncated or damaged", name);
    return NULL;
  }
  int gray = 1;
  for (size_t i = 0; i < ncolors; i++) gray &= pal[4 * i] == pal[4 * i + 1] && pal[4 * i] == pal[4 * i + 2];
  int nplanes = bits == 8 && gray ? 1 : 3, dts[3] = {8, 8, 8};
  CvImage *img = newImage(nplanes, w, h, dts, nplanes == 1 ? CM_MONO : CM_RGB);
  if (!img) return NULL;
  for (int y = 0; y < h; y++) {
    const uint8_t *row = f + off + (size_t)(topDown ? y : h - 1 - y) * stride;
    for (int x = 0; x < w; x++) {
      uint8_t bgr[3];
      if (bits == 8) {
        if (row[x] >= ncolors) memset(bgr, 0, 3); else memcpy(bgr, pal + 4 * row[x], 3);
      } else memcpy(bgr, row + (size_t)x * (bits / 8), 3);
      for (int c = 0; c < nplanes; c++) { /* planes are R, G, B */
        CvPlane *pl = &img->planes[c];
        pl->base[pl->vpat[x].x + pl->vpat[y].y] = bgr[nplanes == 1 ? 0 : 2 - c];
      }
    }
  }
  return img;
}

int LoadImageFile(const char *name, void **image) {
  if (!image) return 0;
  *image = NULL;
  if (!name) {
    CvStubSetError(E_PARAMETER, "no file name");
    return 0;
  }
  const char *ext = strrchr(name, '.');
  if (ext && !strcasecmp(ext, ".vin")) { /* a driver file: its device, from libCVCDriver (CVCDriver.c) */
    void *lib = dlopen("libCVCDriver.so", RTLD_NOW);
    int (*load)(const char *, void **) = lib ? (int (*)(const char *, void **))dlsym(lib, "LoadDeviceObject") : NULL;
    if (!load) CvStubSetError(E_FILEIO, "no driver library for '%s'", name);
    return load && load(name, image) >= 0;
  }
  FILE *fp = fopen(name, "rb");
  if (!fp) {
    CvStubSetError(E_FILEIO, "cannot open '%s': %s", name, strerror(errno));
    return 0;
  }
  size_t cap = 1 << 16, size = 0, got;
  uint8_t *buf = malloc(cap);
  while (buf && (got = fread(buf + size, 1, cap - size, fp)) > 0) {
    size += got;
    if (size == cap) {
      uint8_t *nb = realloc(buf, cap *= 2);
      if (!nb) free(buf);
      buf = nb;
    }
  }
  fclose(fp);
  if (!buf) {
    CvStubSetError(E_MEMORY, "out of memory reading '%s'", name);
    return 0;
  }
  *image = readBmp(name, buf, size);
  free(buf);
  return *image != NULL;
}

int WriteImageFile(void *image, const char *name) {
  CvImage *img = asImage(image);
  if (!img) return 0;
  const char *dot = name ? strrchr(name, '.') : NULL;
  if (!dot || strcasecmp(dot, ".bmp") != 0) {
    CvStubSetError(E_NOTSUPPORTED, "cannot write '%s': only .bmp files are written", name ? name : "");
    return 0;
  }
  int n = img->nplanes, w = img->width, h = img->height;
  for (int c = 0; c < n; c++)
    if ((img->planes[c].dt & ~CVDT_OVERLAY) != 8) n = 0;
  if (n != 1 && n != 3) {
    CvStubSetError(E_NOTSUPPORTED, "cannot write '%s': a bitmap needs 1 or 3 planes of 8 bit unsigned", name);
    return 0;
  }
  size_t stride = ((size_t)w * 8 * n + 31) / 32 * 4, palSize = n == 1 ? 1024 : 0;
  size_t off = 54 + palSize, total = off + stride * h;
  uint8_t *f = calloc(total, 1);
  if (!f) {
    CvStubSetError(E_MEMORY, "out of memory writing '%s'", name);
    return 0;
  }
  f[0] = 'B', f[1] = 'M';
  wr32(f + 2, (uint32_t)total), wr32(f + 10, (uint32_t)off), wr32(f + 14, 40);
  wr32(f + 18, (uint32_t)w), wr32(f + 22, (uint32_t)h), wr16(f + 26, 1), wr16(f + 28, (uint16_t)(8 * n));
  wr32(f + 34, (uint32_t)(stride * h)), wr32(f + 38, 2835), wr32(f + 42, 2835);
  if (n == 1) {
    wr32(f + 46, 256);
    for (int i = 0; i < 256; i++) f[54 + 4 * i] = f[55 + 4 * i] = f[56 + 4 * i] = (uint8_t)i;
  }
  for (int y = 0; y < h; y++) {
    uint8_t *row = f + off + (size_t)(h - 1 - y) * stride;
    for (int x = 0; x < w; x++)
      for (int c = 0; c < n; c++) { /* file order B, G, R */
        CvPlane *pl = &img->planes[n == 1 ? 0 : 2 - c];
        row[(size_t)x * n + c] = pl->base[pl->vpat[x].x + pl->vpat[y].y];
      }
  }
  FILE *fp = fopen(name, "wb");
  int ok = fp && fwrite(f, 1, total, fp) == total;
  if (fp && fclose(fp) != 0) ok = 0;
  if (!ok) CvStubSetError(E_FILEIO, "cannot write '%s': %s", name, strerror(errno));
  free(f);
  return ok;
}

/* ---- strings of all stand-ins (cvcimg.h) ---- */

/* UTF-16 (2-byte units) to UTF-8; NULL gives NULL; the caller frees the result */
char *CvStubUtf16ToUtf8(const uint16_t *s) {
  size_t n = 0;
  while (s && s[n]) n++;
  char *out = s ? malloc(3 * n + 1) : NULL, *o = out;
  for (size_t i = 0; out && i < n; i++) {
    uint32_t c = s[i];
    if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
      c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
    if (c < 0x80) *o++ = (char)c;
    else if (c < 0x800) *o++ = (char)(0xC0 | c >> 6), *o++ = (char)(0x80 | (c & 63));
    else if (c < 0x10000) *o++ = (char)(0xE0 | c >> 12), *o++ = (char)(0x80 | (c >> 6 & 63)), *o++ = (char)(0x80 | (c & 63));
    else *o++ = (char)(0xF0 | c >> 18), *o++ = (char)(0x80 | (c >> 12 & 63)), *o++ = (char)(0x80 | (c >> 6 & 63)), *o++ = (char)(0x80 | (c & 63));
  }
  if (out) *o = 0;
  return out;
}

/* UTF-8 to UTF-16 units; with out and cap > 0 writes the text cut to cap - 1 units and a zero;
 * returns the units of the whole text without the zero */
size_t CvStubUtf8ToUtf16(const char *s, uint16_t *out, size_t cap) {
  const unsigned char *p = (const unsigned char *)s;
  size_t k = 0;
  if (!out) cap = 0;
  while (*p) {
    uint32_t c = *p++;
    int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (extra) c &= 0x3F >> extra;
    while (extra-- > 0 && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
    if (c >= 0x10000) { c -= 0x10000; if (k + 1 < cap) out[k] = (uint16_t)(0xD800 | c >> 10); k++; c = 0xDC00 | (c & 0x3FF); }
    if (k + 1 < cap) out[k] = (uint16_t)c;
    k++;
  }
  if (cap > 0) out[k < cap ? k : cap - 1] = 0;
  return k;
}

int CvStubPutA(const char *s, char *buf, intptr_t *size) {
  intptr_t k = (intptr_t)strlen(s);
  if (!size) return E_PARAMETER;
  if (buf && *size > 0) {
    intptr_t c = k < *size ? k : *size - 1;
    memcpy(buf, s, c);
    buf[c] = 0;
  }
  *size = k + 1;
  return 0;
}

int CvStubPutW(const char *s, uint16_t *buf, intptr_t *size) {
  if (!size) return E_PARAMETER;
  *size = (intptr_t)CvStubUtf8ToUtf16(s, buf, *size > 0 ? (size_t)*size : 0) + 1;
  return 0;
}

/* ---- image files ---- */

int LoadImageFileW(const uint16_t *fileName, void **image) {
  return CVSTUB_UTF8(name, fileName, LoadImageFile(name, image));
}

int WriteImageFileW(void *image, const uint16_t *fileName) {
  return CVSTUB_UTF8(name, fileName, WriteImageFile(image, name));
}

/* "lossy" files: only .bmp files are written here, which keep every pixel, so quality sets nothing */
int WriteLossyImageFile(void *image, double quality, const char *name) { return WriteImageFile(image, name); }

int WriteLossyImageFileW(void *image, double quality, const uint16_t *fileName) {
  return CVSTUB_UTF8(name, fileName, WriteLossyImageFile(image, quality, name));
}
