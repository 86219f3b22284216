/* Stand-in, not the vendor runtime: libCVCImg.so stands in for the native image core library
 * "CVCImg" behind the ImgLib P/Invoke class. It keeps image objects (width, height, planes, a data
 * type per plane, pixel memory and a VPAT per plane), shares and releases every stand-in object
 * (cvobject.h), reads and writes pixels, and loads and saves Windows .bmp files (8-bit with palette,
 * 24 and 32 bit colour), wraps caller memory, duplicates images and draws them into a GDI+ graphics
 * (the "device context" Mono's Graphics.GetHdc hands out, drawn through libgdiplus). It also holds
 * the last error text that CVCore's CVCGetLastErrorW reports and the string output of all stand-ins. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <math.h>
#include <errno.h>
#include <dlfcn.h>
#include "cvobject.h"
#include "cvcimg.h"

#define VPAT_FRINGE 4 /* entries before index 0 and after the last pixel (C# Vpat.VpatFringe) */

typedef struct { double x0, y0, x1, y1, x2, y2; } Area2D; /* P0, P1, P2 as the C# struct */

typedef int (*PixelUnaryCallback)(void *priv, void *pixel, int x, int y);
typedef int (*LineCallback)(void *priv, int linesToDo);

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
  void (*release)(void *base, void *user); /* images over caller memory (CreateImageFromPointer) */
  void *releaseBase, *releaseUser;
} CvImage;

enum { CM_RGBGUESS = -2, CM_MONOGUESS = -1, CM_UNKNOWN = 0, CM_MONO = 1, CM_RGB = 2 };

/* ---- last error (per thread) ---- */

static __thread int lastCode;
static __thread char lastText[512];

int CvStubSetError(int code, const char *format, ...) {
  va_list ap;
  va_start(ap, format);
  vsnprintf(lastText, sizeof lastText, format, ap);
  va_end(ap);
  return lastCode = code;
}

int CvStubGetError(const char **text) {
  if (text) *text = lastText;
  return lastCode;
}

/* ---- objects ---- */

int IsImage(void *handle) { return cvobj_is(handle, CVOBJ_KIND_IMAGE); }

int ShareObject(void *handle) { return cvobj_share(handle) > 0; }

int ReleaseObject(void **handle) {
  if (!handle || cvobj_release(*handle) < 0) return 0;
  *handle = NULL;
  return 1;
}

int RefCount(void *handle) { return cvobj_is(handle, 0) ? (int)((CvObject *)handle)->refcount : -1; }

int ShareImage(void *handle) { return IsImage(handle) ? (int)cvobj_share(handle) : -1; }

int ReleaseImage(void *handle) { return IsImage(handle) ? (int)cvobj_release(handle) : -1; }

/* ---- data types ---- */

int BitsPerPixel(int dt) { return dt & CVDT_BITS; }

int BytesPerPixel(int dt) { return (BitsPerPixel(dt) + 7) / 8; }

static int dtValid(int dt) {
  int bits = BitsPerPixel(dt);
  if (dt & CVDT_FLOAT) return bits == 32 || bits == 64;
  return bits >= 1 && bits <= 64;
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
  int n = BytesPerPixel(dt), bits = BitsPerPixel(dt);
  if (dt & CVDT_FLOAT) {
    if (n == 4) { float f = (float)v; memcpy(p, &f, 4); } else memcpy(p, &v, 8);
    return;
  }
  double lo = (dt & CVDT_SIGNED) ? -ldexp(1, bits - 1) : 0;
  double hi = (dt & CVDT_SIGNED) ? ldexp(1, bits - 1) - 1 : ldexp(1, bits) - 1;
  v = isnan(v) ? 0 : v < lo ? lo : v > hi ? hi : floor(v + 0.5);
  uint64_t u = (dt & CVDT_SIGNED) ? (v >= 0x1p63 ? (uint64_t)INT64_MAX : (uint64_t)(int64_t)v)
                                   : (v >= 0x1p64 ? UINT64_MAX : (uint64_t)v);
  for (int i = 0; i < n; i++, u >>= 8) p[i] = (uint8_t)u;
}

double CvStubReadPixel(const void *p, int datatype) { return readPixel(p, datatype); }

void CvStubWritePixel(void *p, int datatype, double value) { writePixel(p, datatype, value); }

/* ---- images ---- */

static void destroyImage(CvObject *o) {
  CvImage *img = (CvImage *)o;
  for (int i = 0; img->planes && i < img->nplanes; i++) free(img->planes[i].vpatAlloc);
  free(img->planes);
  free(img->mem);
  if (img->release) img->release(img->releaseBase, img->releaseUser);
  free(img);
}

/* dts: one data type per plane; with wrap set the planes point into wrap (no memory of their own) */
static CvImage *newImageOver(int nplanes, int width, int height, const int *dts, int colorModel, uint8_t *wrap,
                             intptr_t pitchX, intptr_t pitchY, intptr_t pitchPlane, const int *order) {
  if (nplanes < 1 || width < 1 || height < 1) {
    CvStubSetError(E_PARAMETER, "invalid image size %d x %d with %d planes", width, height, nplanes);
    return NULL;
  }
  size_t total = 0, pixels = (size_t)width * (size_t)height;
  for (int i = 0; i < nplanes; i++) {
    if (!dtValid(dts[i])) {
      CvStubSetError(E_DATATYPE, "unsupported data type %d", dts[i]);
      return NULL;
    }
    total += pixels * BytesPerPixel(dts[i]);
  }
  CvImage *img = cvobj_alloc(sizeof(CvImage), CVOBJ_KIND_IMAGE, destroyImage);
  int n = (width > height ? width : height) + 2 * VPAT_FRINGE;
  if (img) {
    img->width = width, img->height = height, img->nplanes = nplanes, img->colorModel = colorModel;
    img->mem = wrap ? NULL : calloc(total, 1);
    img->planes = calloc(nplanes, sizeof(CvPlane));
  }
  if (!img || (!wrap && !img->mem) || !img->planes) {
    if (img) destroyImage(&img->obj);
    CvStubSetError(E_MEMORY, "out of memory for a %d x %d image with %d planes", width, height, nplanes);
    return NULL;
  }
  uint8_t *base = img->mem;
  for (int i = 0; i < nplanes; i++) {
    CvPlane *pl = &img->planes[i];
    intptr_t bpp = wrap ? pitchX : BytesPerPixel(dts[i]), line = wrap ? pitchY : bpp * width;
    pl->dt = dts[i];
    pl->base = wrap ? wrap + order[i] * pitchPlane : base;
    base += pixels * bpp;
    pl->vpatAlloc = malloc(n * sizeof(CvVpaEntry));
    if (!pl->vpatAlloc) {
      destroyImage(&img->obj);
      CvStubSetError(E_MEMORY, "out of memory for the VPAT");
      return NULL;
    }
    pl->vpat = pl->vpatAlloc + VPAT_FRINGE;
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

int CreateGenericImageDT(int planes, int width, int height, int datatype, void **image) {
  if (!image) return 0;
  int *dts = malloc((planes > 0 ? planes : 1) * sizeof(int));
  for (int i = 0; dts && i < planes; i++) dts[i] = datatype;
  *image = dts ? newImage(planes, width, height, dts,
                          planes == 1 ? CM_MONOGUESS : planes == 3 ? CM_RGBGUESS : CM_UNKNOWN)
               : NULL;
  free(dts);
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

int GetImageVPA(void *image, int plane, void **base, void **vpat) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl) return 0;
  if (base) *base = pl->base;
  if (vpat) *vpat = pl->vpat;
  return 1;
}

/* pixel address through the VPAT, NULL (with the error set) outside the image */
static uint8_t *pixelAt(void *image, int plane, int x, int y, int *dt) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl) return NULL;
  CvImage *img = (CvImage *)image;
  if (x < 0 || y < 0 || x >= img->width || y >= img->height) {
    CvStubSetError(E_PARAMETER, "pixel (%d, %d) is outside the %d x %d image", x, y, img->width, img->height);
    return NULL;
  }
  *dt = pl->dt;
  return pl->base + pl->vpat[x].x + pl->vpat[y].y;
}

void *CvStubPixelAt(void *image, int plane, int x, int y, int *datatype) {
  int dt;
  uint8_t *p = pixelAt(image, plane, x, y, &dt);
  if (p && datatype) *datatype = dt;
  return p;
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

/* Visits the pixels of the area (the parallelogram P0, P0 + (P1 - P0), P0 + (P2 - P0), corners
 * included) inside the image, line by line. Returns the number of pixels visited, or a negative
 * error code. The image coordinate system of the stand-in images is the identity, so useCS changes
 * nothing. */
static int scanArea(void *image, int plane, Area2D a, int density,
                    int (*visit)(void *ctx, uint8_t *p, int x, int y, int dt), void *ctx,
                    LineCallback startLine, LineCallback endLine, void *priv) {
  CvPlane *pl = asPlane(image, plane);
  if (!pl) return lastCode;
  CvImage *img = (CvImage *)image;
  double ux = a.x1 - a.x0, uy = a.y1 - a.y0, vx = a.x2 - a.x0, vy = a.y2 - a.y0;
  double det = ux * vy - uy * vx, eps = 1e-9;
  double xs[4] = {a.x0, a.x1, a.x2, a.x1 + a.x2 - a.x0}, ys[4] = {a.y0, a.y1, a.y2, a.y1 + a.y2 - a.y0};
  double minx = xs[0], maxx = xs[0], miny = ys[0], maxy = ys[0];
  for (int i = 1; i < 4; i++) {
    minx = fmin(minx, xs[i]), maxx = fmax(maxx, xs[i]);
    miny = fmin(miny, ys[i]), maxy = fmax(maxy, ys[i]);
  }
  int x0 = (int)fmax(0, ceil(minx - eps)), x1 = (int)fmin(img->width - 1, floor(maxx + eps));
  int y0 = (int)fmax(0, ceil(miny - eps)), y1 = (int)fmin(img->height - 1, floor(maxy + eps));
  int step = density > 0 && density < 1000 ? (1000 + density - 1) / density : 1, count = 0;
  for (int y = y0; y <= y1; y += step) {
    if (startLine && !startLine(priv, (y1 - y) / step + 1)) break;
    for (int x = x0; x <= x1; x += step) {
      if (fabs(det) > eps) { /* a degenerate area (line or point) is its bounding box */
        double s = ((x - a.x0) * vy - (y - a.y0) * vx) / det, t = (ux * (y - a.y0) - uy * (x - a.x0)) / det;
        if (s < -eps || s > 1 + eps || t < -eps || t > 1 + eps) continue;
      }
      count++;
      if (!visit(ctx, pl->base + pl->vpat[x].x + pl->vpat[y].y, x, y, pl->dt)) return count;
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

typedef struct { PixelUnaryCallback cb; void *priv; } UnaryCtx;

static int unaryVisit(void *ctx, uint8_t *p, int x, int y, int dt) {
  UnaryCtx *c = ctx;
  return c->cb(c->priv, p, x, y) != 0;
}

int ScanPlaneUnary(void *image, int plane, Area2D area, int density, int useCS, PixelUnaryCallback pixelCallback,
                   LineCallback startLine, LineCallback endLine, void *priv) {
  (void)useCS;
  if (!pixelCallback) return CvStubSetError(E_PARAMETER, "no pixel callback");
  UnaryCtx c = {pixelCallback, priv};
  return scanArea(image, plane, area, density, unaryVisit, &c, startLine, endLine, priv);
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

int CreateDuplicateImageEx(void *in, void **out) {
  CvImage *src = asImage(in);
  if (!out || !src) return 0;
  int dts[64] = {0}, n = src->nplanes < 64 ? src->nplanes : 64;
  for (int i = 0; i < n; i++) dts[i] = src->planes[i].dt;
  CvImage *img = newImage(n, src->width, src->height, dts, src->colorModel);
  for (int i = 0; img && i < n; i++) {
    CvPlane *s = &src->planes[i], *d = &img->planes[i];
    int bpp = BytesPerPixel(s->dt);
    for (int y = 0; y < src->height; y++)
      for (int x = 0; x < src->width; x++)
        memcpy(d->base + d->vpat[x].x + d->vpat[y].y, s->base + s->vpat[x].x + s->vpat[y].y, bpp);
  }
  *out = img;
  return img != NULL;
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
